/*
 * Process entry point. It sets the PDF library to community licensing, prepares the database,
 * starts the barcode server on port 5055 and a sync every five minutes, then hands control to
 * Avalonia, whose startup is handled by App.
 */
using System;
using Avalonia;
using QuestPDF.Infrastructure;
using ShopManager.Network;
using ShopManager.Data;

namespace ShopManager;
public class Program
{
    public static BarcodeServer? BarcodeServer { get; private set; }
    [STAThread]
    public static void Main(string[] args)
    {
        QuestPDF.Settings.License = LicenseType.Community;
        Database.Initialize();
        BarcodeServer = new BarcodeServer();
        BarcodeServer.Start(5055);
        Console.WriteLine(MachineId.Get());
        // The shared instance keeps the auto-sync timer referenced for the program's whole run.
        RemoteSyncService.Instance.StartAutoSync(TimeSpan.FromMinutes(5));
        BuildAvaloniaApp()
            .StartWithClassicDesktopLifetime(args);
    }


    public static AppBuilder BuildAvaloniaApp()
        => AppBuilder.Configure<App>()
            .UsePlatformDetect()
            .LogToTrace();

}
