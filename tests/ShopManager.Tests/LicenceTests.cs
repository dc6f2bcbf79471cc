/*
 * Tests the start-up window, the licence window and the activate dialog reached from the trial
 * footer, running headless against a licence server that refuses every key. It checks that
 * start-up shows the licence window and that empty or refused keys leave each window open.
 */
using Avalonia;
using Avalonia.Headless.XUnit;
using Xunit;
using ShopManager.Views;
using static ShopManager.Tests.TestSetup;

namespace ShopManager.Tests;

/// <summary>
/// The start and the licence windows, against the licence stand-in, which always refuses.
/// </summary>
public class LicenceTests
{
    public LicenceTests() => Reset();

    [AvaloniaFact]
    public async Task Start_RefusedLicence_ShowsLicenseWindow()
    {
        // Runs the application's start-up path directly, which makes the licence check.
        Application.Current!.OnFrameworkInitializationCompleted();

        await Until(() => Desktop.MainWindow is LicenseWindow { IsVisible: true });
        // A refused check leaves the trial flag off.
        Assert.False(TrialInfo.IsTrial);
    }

    [AvaloniaFact]
    public async Task LicenseWindow_EmptyOrRefusedKey_StaysOpen()
    {
        var window = Show(new LicenseWindow());
        Click(window, "Activate License");

        window.LicenseKeyBox.Text = "SM-1234-5678";
        Click(window, "Activate License");
        // Half a second gives the server's answer time to arrive, and RunJobs then handles it
        // before the asserts.
        await Task.Delay(500);
        Avalonia.Threading.Dispatcher.UIThread.RunJobs();

        Assert.True(window.IsVisible);
        Assert.Empty(Desktop.Windows.OfType<MainWindow>());
    }

    [AvaloniaFact]
    public async Task TrialFooter_Activate_RefusesEmptyAndInvalidKeys()
    {
        // The trial state is set before the main window is built, so the footer shows it.
        TrialInfo.IsTrial = true;
        TrialInfo.DaysLeft = 3;
        var main = Show(new MainWindow());
        Assert.Equal("Trial — 3 day(s) remaining", main.TrialFooterText.Text);

        Click(main, "Activate");
        var activate = Window<ActivateWindow>();
        Click(activate, "Activate");
        // The empty key is refused at once, without a call to the server.
        Assert.Contains("Please enter a license key.", Messages());

        activate.LicenseBox.Text = "SM-1234-5678";
        Click(activate, "Activate");
        await Until(() => Messages().Contains("Invalid license key."));
    }
}
