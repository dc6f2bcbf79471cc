/*
 * Polls the license server once a second for a barcode tied to this shop's stored uid and raises
 * an event when one comes back. A static timer drives each Poll, and a missing uid, a network
 * failure or malformed JSON just skips that round.
 */
using System;
using System.Net.Http;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using ShopManager.Data;
using ShopManager;





namespace ShopManager.Network
{
    public static class PhpBarcodePoller
    {
        private static readonly HttpClient _http = new();

        private static Timer? _timer;

        private static string? _lastDeliveredBarcode;

        public static event Action<string>? BarcodeReceived;

        public static void Start()
        {
            if (_timer != null) return;
            // Due time 0 fires the first poll at once; the async lambda is not awaited by the
            // timer, so a slow request can overlap the next tick.
            _timer = new Timer(async _ => await Poll(), null, 0, 1000);
        }

        private static async Task Poll()
        {
            try
            {
                var shopUid = Database.GetSetting("shop_uid");
                if (string.IsNullOrWhiteSpace(shopUid))
                    return;

                var url =
                    $"{LicenseApi.Server}/app/barcode.php?key=YOUR_API_KEY&shop_uid={shopUid}";

                var response = await _http.GetStringAsync(url);

                using var doc = JsonDocument.Parse(response);
                var root = doc.RootElement;

                // GetProperty throws if the key is absent, which the catch below turns into a
                // skipped round.
                var barcode = root.GetProperty("barcode").GetString();

                if (!string.IsNullOrWhiteSpace(barcode))
                {
                    Console.WriteLine("SERVER BARCODE: " + barcode);
                    BarcodeReceived?.Invoke(barcode);
                }


            }
            catch
            {
                // Phone offline or server unreachable → ignore silently
            }
        }
    }
}
