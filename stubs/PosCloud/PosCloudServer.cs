// Stand-in for the POS cloud server (not reachable here): the licence endpoints (which always
// refuse), sales sync and sales summary kept in memory per shop, and the phone barcode queue.
using System.Collections.Concurrent;
using System.Globalization;
using System.Text.Json;

namespace PosCloud;

public static class PosCloudServer
{
    public const string DefaultUrl = "http://127.0.0.1:5080";

    /// <summary>Maps all endpoints; honours --urls (default http://127.0.0.1:5080). Each built
    /// app has its own in-memory state. Does not start the printer stand-in.</summary>
    public static WebApplication Build(string[] args)
    {
        var builder = WebApplication.CreateBuilder(args);
        builder.Logging.SetMinimumLevel(LogLevel.Warning);
        builder.Logging.AddFilter("Microsoft.Hosting.Lifetime", LogLevel.Information);
        if (string.IsNullOrWhiteSpace(builder.Configuration["urls"]))
            builder.WebHost.UseUrls(DefaultUrl);

        var app = builder.Build();
        var sales = new ConcurrentDictionary<string, ConcurrentDictionary<string, Sale>>();
        var barcodes = new ConcurrentDictionary<string, ConcurrentQueue<string>>();

        // Licence server: no key, device or date is ever accepted.
        app.MapPost("/api/trial_check.php", () => Results.Json(new { status = "expired" }));
        app.MapPost("/api/license_activate.php",
            () => Results.Json(new { status = "error", error = "Invalid license key." }));

        app.MapPost("/api/sync_sales.php", async (HttpRequest request) =>
        {
            var (body, error) = await ReadShopRequestAsync(request);
            if (error is not null) return error;
            if (!body.TryGetProperty("sales", out var list) || list.ValueKind != JsonValueKind.Array)
                return Error("sales must be an array.");

            var shop = sales.GetOrAdd(Str(body, "shop_uid")!, _ => new());
            foreach (var s in list.EnumerateArray())
            {
                if (s.ValueKind != JsonValueKind.Object) return Error("Each sale must be an object.");
                var uid = Str(s, "local_sale_uid");
                if (string.IsNullOrWhiteSpace(uid)) uid = Guid.NewGuid().ToString();
                var soldAt = Str(s, "sold_at") ?? "";
                DateOnly? day = soldAt.Length >= 10 && DateOnly.TryParseExact(soldAt[..10], "yyyy-MM-dd",
                    CultureInfo.InvariantCulture, DateTimeStyles.None, out var d) ? d : null;
                shop.TryAdd(uid, new Sale(day, Num(s, "total_price"), Num(s, "vat_amount")));
            }
            return Results.Json(new { status = "ok" });
        });

        app.MapPost("/api/get_sales_summary.php", async (HttpRequest request) =>
        {
            var (body, error) = await ReadShopRequestAsync(request);
            if (error is not null) return error;
            if (!TryDay(body, "from", out var from) || !TryDay(body, "to", out var to))
                return Error("from/to must be yyyy-MM-dd or null.");

            var rows = sales.TryGetValue(Str(body, "shop_uid")!, out var shop) ? shop.Values.ToArray() : [];
            var inRange = rows.Where(s => (from is null && to is null) ||
                (s.Day is { } day && (from is null || day >= from) && (to is null || day <= to))).ToList();
            return Results.Json(new
            {
                status = "ok",
                data = new
                {
                    transactions = inRange.Count,
                    totalSales = inRange.Sum(s => s.TotalPrice),
                    vatTotal = inRange.Sum(s => s.VatAmount)
                }
            });
        });

        // Phone scanner posts a form; PhpBarcodePoller GETs ?key=...&shop_uid=... once a second.
        app.MapPost("/app/barcode.php", async (HttpRequest request) =>
        {
            if (!request.HasFormContentType) return Error("Expected form fields shop_uid and barcode.");
            var form = await request.ReadFormAsync();
            string shopUid = form["shop_uid"].ToString().Trim(), code = form["barcode"].ToString().Trim();
            if (shopUid.Length == 0 || code.Length == 0) return Error("shop_uid and barcode are required.");
            barcodes.GetOrAdd(shopUid, _ => new()).Enqueue(code);
            return Results.Json(new { status = "ok" });
        });
        app.MapGet("/app/barcode.php", (string? shop_uid) =>
        {
            string code = "";
            if (!string.IsNullOrWhiteSpace(shop_uid) && barcodes.TryGetValue(shop_uid.Trim(), out var queue))
                queue.TryDequeue(out code!);
            return Results.Json(new { barcode = code ?? "" });
        });

        return app;
    }

    private sealed record Sale(DateOnly? Day, decimal TotalPrice, decimal VatAmount);

    private static IResult Error(string message) => Results.Json(new { status = "error", message });

    /// <summary>Parses a JSON object body that carries a non-blank shop_uid and api_token.</summary>
    private static async Task<(JsonElement Body, IResult? Error)> ReadShopRequestAsync(HttpRequest request)
    {
        JsonElement body;
        try
        {
            using var doc = await JsonDocument.ParseAsync(request.Body);
            body = doc.RootElement.Clone();
        }
        catch (JsonException) { return (default, Error("Request body must be JSON.")); }

        if (body.ValueKind != JsonValueKind.Object) return (body, Error("Request body must be a JSON object."));
        if (string.IsNullOrWhiteSpace(Str(body, "shop_uid")) || string.IsNullOrWhiteSpace(Str(body, "api_token")))
            return (body, Error("shop_uid and api_token are required."));
        return (body, null);
    }

    private static string? Str(JsonElement obj, string name) =>
        obj.TryGetProperty(name, out var v) && v.ValueKind == JsonValueKind.String ? v.GetString() : null;

    private static decimal Num(JsonElement obj, string name)
    {
        if (!obj.TryGetProperty(name, out var v)) return 0m;
        if (v.ValueKind == JsonValueKind.Number && v.TryGetDecimal(out var n)) return n;
        return v.ValueKind == JsonValueKind.String &&
            decimal.TryParse(v.GetString(), NumberStyles.Number, CultureInfo.InvariantCulture, out n) ? n : 0m;
    }

    private static bool TryDay(JsonElement obj, string name, out DateOnly? day)
    {
        day = null;
        if (!obj.TryGetProperty(name, out var v) || v.ValueKind == JsonValueKind.Null) return true;
        if (v.ValueKind != JsonValueKind.String) return false;
        if (string.IsNullOrWhiteSpace(v.GetString())) return true;
        var ok = DateOnly.TryParseExact(v.GetString(), "yyyy-MM-dd", CultureInfo.InvariantCulture,
            DateTimeStyles.None, out var d);
        day = ok ? d : null;
        return ok;
    }
}
