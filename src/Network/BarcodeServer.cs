/*
 * Runs a small embedded HTTP listener that takes barcodes posted as form data to /scan, keeps the
 * latest one and raises an event for each non-blank value. Start builds the app once and launches
 * it without awaiting, so the call returns while the server keeps running.
 */
using System;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Routing;


namespace ShopManager.Network;

public class BarcodeServer
{
    private WebApplication? _app;

    public string? LastBarcode { get; private set; }
    public event Action<string>? BarcodeReceived;

    public void Start(int port = 5055)
    {
        // A second Start call is ignored, even with a different port, because _app is already set.
        if (_app != null) return;

        var builder = WebApplication.CreateBuilder();
        _app = builder.Build();

        _app.MapPost("/scan", async context =>
        {
            var form = await context.Request.ReadFormAsync();
            var barcode = form["barcode"].ToString();

            if (!string.IsNullOrWhiteSpace(barcode))
            {
                LastBarcode = barcode;
                Console.WriteLine("📦 Barcode received: " + barcode);
                // Handlers run on the request's thread, not on the thread that called Start.
                BarcodeReceived?.Invoke(barcode);
            }
            else
            {
                Console.WriteLine("⚠ Empty barcode received");
            }

            context.Response.StatusCode = 200;
            await context.Response.WriteAsync("OK");
        });

        _app.RunAsync($"http://0.0.0.0:{port}");
    }
}
