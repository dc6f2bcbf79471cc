/*
 * Fetches a sales summary for one shop and device by posting a JSON body and reading back a
 * status, message and data envelope. A non-success HTTP code, a status other than ok or missing
 * data each becomes an InvalidOperationException, so callers get either a full summary or an
 * exception.
 */
using System;
using System.Net.Http;
using System.Text;
using System.Text.Json;
using System.Threading.Tasks;

namespace ShopManager.Network
{
    public sealed class RemoteQueryService
    {
        private static string SalesSummaryUrl => LicenseApi.Server + "/api/get_sales_summary.php";

        private readonly HttpClient _http;

        public RemoteQueryService(HttpClient? httpClient = null)
        {
            // An injected client is used as it is; only the fallback client gets the 15-second
            // timeout.
            _http = httpClient ?? new HttpClient
            {
                Timeout = TimeSpan.FromSeconds(15)
            };
        }

        /// <summary>
        /// Requests the sales summary from the remote server.
        /// Returns the transaction count, total sales and VAT total.
        /// </summary>
        public async Task<RemoteSalesSummary> GetSalesSummaryAsync(
            string shopUid,
            string deviceUid,
            string apiToken,
            DateTime? from = null,
            DateTime? to = null)
        {
            // Dates go out as yyyy-MM-dd strings, so any time part is dropped, and a null bound
            // serializes as JSON null.
            var payload = new
            {
                shop_uid = shopUid,
                device_uid = deviceUid,
                api_token = apiToken,
                from = from?.ToString("yyyy-MM-dd"),
                to = to?.ToString("yyyy-MM-dd")
            };

            var json = JsonSerializer.Serialize(payload);
            using var content = new StringContent(json, Encoding.UTF8, "application/json");

            using var response = await _http.PostAsync(SalesSummaryUrl, content).ConfigureAwait(false);
            var body = await response.Content.ReadAsStringAsync().ConfigureAwait(false);

            // The body is read before the status check so the server's error text can be put into
            // the exception message.
            if (!response.IsSuccessStatusCode)
                throw new InvalidOperationException($"Remote server error ({(int)response.StatusCode}): {body}");

            // Case-insensitive matching maps keys such as "status" and "data" onto the PascalCase
            // properties.
            var remote = JsonSerializer.Deserialize<ApiResponse>(body, new JsonSerializerOptions
            {
                PropertyNameCaseInsensitive = true
            });

            if (remote == null) throw new InvalidOperationException("Invalid response from remote server.");
            // The status comparison ignores case, so "OK" also passes; a null Message falls back
            // to a generic text.
            if (!string.Equals(remote.Status, "ok", StringComparison.OrdinalIgnoreCase))
                throw new InvalidOperationException(remote.Message ?? "Remote query failed.");

            if (remote.Data == null) throw new InvalidOperationException("Remote response contained no data.");

            return new RemoteSalesSummary(
                remote.Data.Transactions,
                remote.Data.TotalSales,
                remote.Data.VatTotal);
        }

        private sealed class ApiResponse
        {
            public string? Status { get; set; }
            public string? Message { get; set; }
            public SalesData? Data { get; set; }
        }

        private sealed class SalesData
        {
            public int Transactions { get; set; }
            public decimal TotalSales { get; set; }
            public decimal VatTotal { get; set; }
        }
    }
}
