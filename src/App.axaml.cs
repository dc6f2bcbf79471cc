/*
 * Chooses the first window at startup. It starts the barcode poller, asks the license server about
 * this machine, then shows the license window or the first setup step still missing: admin
 * creation, then shop setup, then user login. The license reply also sets the shared TrialInfo
 * flag and day count.
 */
using System;
using System.Threading.Tasks;
using Avalonia;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Markup.Xaml;
using ShopManager.Data;
using ShopManager.Network;
using ShopManager.Security;
using ShopManager.Views;

namespace ShopManager;

public partial class App : Application
{
    public override void Initialize()
    {
        AvaloniaXamlLoader.Load(this);
    }

    public override async void OnFrameworkInitializationCompleted()
    {
        // This runs before the desktop-lifetime check, so the poller starts whatever kind of
        // application lifetime is in use.
        PhpBarcodePoller.Start();
        
        if (ApplicationLifetime is IClassicDesktopStyleApplicationLifetime desktop)
        {
            // License check
            bool licenseOk = await CheckLicenseAsync();
            // A failed or unlicensed check shows only the license window and skips every setup and
            // login step.
            if (!licenseOk)
            {
                desktop.MainWindow = new LicenseWindow();
            }
            else
            {
                // The checks run in this order, so a fresh install goes through admin creation,
                // then shop setup, then login on later starts.
                if (!AdminService.AdminExists())
                {
                    desktop.MainWindow = new CreateAdminWindow();
                }
                else if (!Database.HasShopSetup())
                {
                    desktop.MainWindow = new ShopSetupWindow();
                }
                else
                {
                    desktop.MainWindow = new UserLoginWindow();
                }
            }
            // Every branch above assigns MainWindow, so it is never null here.
            desktop.MainWindow!.Show();
        }
        base.OnFrameworkInitializationCompleted();
    }
    
    /// <summary>
    /// Returns true only for the statuses "licensed" and "trial". It returns false for any other
    /// status and for any exception, so an unreachable server or a reply without a status leads to
    /// the license window.
    /// </summary>
    private async Task<bool> CheckLicenseAsync()
    {

    try
    {
        string deviceUid = MachineId.Get();
        var result = await LicenseApi.Post("trial_check.php", new { device_uid = deviceUid });
        string status = result.GetProperty("status").GetString();

        Console.WriteLine("License status: " + status);

        if (status == "licensed")
        {
            TrialInfo.IsTrial = false;
            TrialInfo.DaysLeft = 0;
            return true;
        }
        else if (status == "trial")
        {
            // If days_left is missing, TrialInfo keeps its earlier values, but the trial still
            // counts as valid.
            if (result.TryGetProperty("days_left", out var daysProp))
            {
                TrialInfo.DaysLeft = daysProp.GetInt32();
                TrialInfo.IsTrial = true;
                Console.WriteLine("Trial days left: " + TrialInfo.DaysLeft);
            }
            return true;
        }
        else
        {
            TrialInfo.IsTrial = false;
            TrialInfo.DaysLeft = 0;
            return false;
        }
    }
    catch (Exception ex)
    {
        Console.WriteLine("License check failed: " + ex.Message);
        return false;
    }
}
}
