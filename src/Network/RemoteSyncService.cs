/*
 * Uploads locally recorded sales that are not yet synced to the server and flags them as synced
 * once the server answers with status ok. The timer or a direct call runs SyncOnce. It reads the
 * pending rows from the SQLite file, posts them with the shop's stored ids and token, and then
 * marks the sent rows by their local_sale_uid. Any failure leaves the rows unsynced, so they go
 * out again on the next run.
 */
using System.Net.Http;
using System.Text;
using System.Text.Json;
using Microsoft.Data.Sqlite;
using ShopManager.Data;
using System.IO;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;





namespace ShopManager.Network
{
    public class RemoteSyncService
    {
        /// <summary>
        /// Single shared instance; its timer field holds the auto-sync schedule.
        /// </summary>
        public static RemoteSyncService Instance { get; } = new();

        private static readonly HttpClient _http = new();
        private System.Threading.Timer? _timer;

        private static string API_URL =>
            LicenseApi.Server + "/api/sync_sales.php";

        private static string SHOP_UID =>
            Database.GetSetting("shop_uid") ?? "";

        private static string DEVICE_UID =>
            Database.GetSetting("device_uid") ?? "";

        private static string API_TOKEN =>
            Database.GetSetting("api_token") ?? "";

        /// <summary>
        /// Fixed database location under the user's application data folder; reading and marking
        /// each open their own connection to it.
        /// </summary>
        private static readonly string DbPath =
            Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
                "ShopManager",
                "shop.db"
            );

        public void StartAutoSync(TimeSpan interval)
        {
            Console.WriteLine("AUTO SYNC STARTED");

            // Fires at once and then every interval; ticks don't wait for each other, so a slow
            // sync can overlap the next one.
            _timer = new System.Threading.Timer(
                async _ => await SyncOnce(),
                null,
                TimeSpan.Zero,
                interval
            );
        }

        public async Task SyncOnce()
        {
            Console.WriteLine("SYNC ATTEMPT");

            try
            {
                var sales = GetUnsyncedSales();
                // When nothing is pending, no request is sent at all.
                if (sales.Count == 0)
                    return;

                var payload = new
                {
                    shop_uid = Database.GetSetting("shop_uid"),
                    device_uid = Database.GetSetting("device_uid"),
                    api_token = Database.GetSetting("api_token"),
                    sales = sales
                };

                var json = JsonSerializer.Serialize(payload);
                using var response = await _http.PostAsync(
                    API_URL,
                    new StringContent(json, Encoding.UTF8, "application/json")
                );

                // A non-success code, or any status other than exactly "ok", returns without
                // marking, so the same rows are sent again next time.
                if (!response.IsSuccessStatusCode)
                    return;

                using var document = JsonDocument.Parse(
                    await response.Content.ReadAsStringAsync()
                );
                var result = document.RootElement;

                if (result.GetProperty("status").GetString() != "ok")
                    return;

                MarkSalesAsSynced(sales);
            }
            catch (Exception ex)
            {
                // Errors such as a locked database or a network failure are logged and swallowed,
                // so the timer keeps firing.
                Console.WriteLine("SYNC ERROR: " + ex.Message);
            }
        }


        private List<object> GetUnsyncedSales()
        {
            var list = new List<object>();

            using var conn = new SqliteConnection($"Data Source={DbPath}");
            conn.Open();

            using var cmd = conn.CreateCommand();
            // A sale without its own id gets one stored, so a re-sent sale keeps the same id and
            // is marked synced by it.
            cmd.CommandText = "UPDATE sales SET local_sale_uid = lower(hex(randomblob(16))) WHERE local_sale_uid IS NULL";
            cmd.ExecuteNonQuery();
            // The column order here fixes the ordinal indexes read below; changing one means
            // changing the other.
            cmd.CommandText =
            @"SELECT
                id,
                product_name,
                quantity,
                unit_price,
                vat_amount,
                total_price,
                sold_at,
                local_sale_uid
              FROM sales
              WHERE synced = 0";

            using var r = cmd.ExecuteReader();
            while (r.Read())
            {
                // These anonymous objects serialize with their snake_case member names as the JSON
                // keys sent to the server.
                list.Add(new
                {
                    id = r.GetInt32(0),
                    product_name = r.GetString(1),
                    quantity = r.GetInt32(2),
                    unit_price = r.GetDecimal(3),
                    vat_amount = r.GetDecimal(4),
                    total_price = r.GetDecimal(5),
                    sold_at = r.GetString(6),
                    local_sale_uid = r.IsDBNull(7)
                        ? Guid.NewGuid().ToString()
                        : r.GetString(7)
                });
            }

            Console.WriteLine("Unsynced sales found: " + list.Count);
            return list;
        }



        private void MarkSalesAsSynced(List<object> sales)
        {
            using var conn = new SqliteConnection($"Data Source={DbPath}");
            conn.Open();
            using var tx = conn.BeginTransaction();

            using var cmd = conn.CreateCommand();
            cmd.CommandText =
            @"UPDATE sales
              SET synced = 1
              WHERE local_sale_uid = $uid";

            var p = cmd.CreateParameter();
            p.ParameterName = "$uid";
            cmd.Parameters.Add(p);

            foreach (var s in sales)
            {
                // The uid is read back by reflection because List<object> hides the anonymous
                // type; the name must match the member set in GetUnsyncedSales.
                p.Value = s.GetType().GetProperty("local_sale_uid")!.GetValue(s);
                cmd.ExecuteNonQuery();
            }

            tx.Commit();
        }
        /// <summary>
        /// Awaitable entry point for an immediate sync outside the timer.
        /// </summary>
        public async Task SyncNowAsync()
        {
            await SyncOnce();
        }


    }
}
