using System.Reflection;
using System.Runtime.CompilerServices;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Headless;
using Avalonia.Interactivity;
using Avalonia.Threading;
using Avalonia.VisualTree;
using Microsoft.Data.Sqlite;
using Xunit;
using PosCloud;
using ShopManager;
using ShopManager.Data;
using ShopManager.Security;

[assembly: AvaloniaTestApplication(typeof(ShopManager.Tests.TestSetup))]
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ShopManager.Tests;

/// <summary>
/// Runs the program's own App headless, with its data in a temporary folder and the cloud
/// stand-in on loopback.
/// </summary>
public static class TestSetup
{
    public static readonly string Home = Path.Combine(Path.GetTempPath(), "shopmanager-tests-" + Environment.ProcessId);
    public static readonly ClassicDesktopStyleApplicationLifetime Desktop = new() { ShutdownMode = ShutdownMode.OnExplicitShutdown };

    [ModuleInitializer]
    internal static void Init()
    {
        // The data folder and the cloud address are read from the environment, as on a shop's PC.
        Directory.CreateDirectory(Home);
        Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Home);
        Environment.SetEnvironmentVariable("HOME", Home);
        var cloud = PosCloudServer.Build(new[] { "--urls", "http://127.0.0.1:0" });
        cloud.StartAsync().GetAwaiter().GetResult();
        Environment.SetEnvironmentVariable("SHOPMANAGER_SERVER", cloud.Urls.First());
        Database.Initialize();
    }

    /// <summary>
    /// The desktop lifetime is handed in as the program's start does, so windows that look for it
    /// find it.
    /// </summary>
    public static AppBuilder BuildAvaloniaApp()
    {
        var builder = AppBuilder.Configure<App>().UseHeadless(new AvaloniaHeadlessPlatformOptions());
        typeof(AppBuilder).GetField("_lifetime", BindingFlags.NonPublic | BindingFlags.Instance)!.SetValue(builder, Desktop);
        return builder;
    }

    /// <summary>
    /// A new empty database (as on first run), no one signed in, and no window open.
    /// </summary>
    public static void Reset()
    {
        foreach (var w in Desktop.Windows.ToList())
            w.Close();
        SqliteConnection.ClearAllPools();
        File.Delete(Path.Combine(Home, "ShopManager", "shop.db"));
        Database.Initialize();
        UserSession.Logout();
        TrialInfo.IsTrial = false;
    }

    public static T Window<T>() where T : Window => Desktop.Windows.OfType<T>().Last();

    /// <summary>
    /// The texts of the plain message windows now open.
    /// </summary>
    public static List<string> Messages() =>
        Desktop.Windows.Select(w => w.Content).OfType<TextBlock>().Select(t => t.Text ?? "").ToList();

    /// <summary>
    /// Clicks the button with this caption, as a user would, and lets the UI thread run.
    /// </summary>
    public static void Click(Visual root, string caption)
    {
        var button = root.GetVisualDescendants().OfType<Button>().First(b => b.Content as string == caption && b.IsEffectivelyVisible);
        button.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
        Dispatcher.UIThread.RunJobs();
    }

    /// <summary>
    /// Lets the UI thread run until the condition holds (network replies come in their own time).
    /// </summary>
    public static async Task Until(Func<bool> condition)
    {
        for (int i = 0; i < 400 && !condition(); i++)
        {
            Dispatcher.UIThread.RunJobs();
            await Task.Delay(25);
        }
        Assert.True(condition());
    }

    /// <summary>
    /// Runs SQL on the program's database file, for what no window shows or sets.
    /// </summary>
    public static object? Sql(string sql, params (string Name, object Value)[] parameters)
    {
        using var conn = new SqliteConnection($"Data Source={Path.Combine(Home, "ShopManager", "shop.db")}");
        conn.Open();
        using var cmd = conn.CreateCommand();
        cmd.CommandText = sql;
        foreach (var (name, value) in parameters)
            cmd.Parameters.AddWithValue(name, value);
        return cmd.ExecuteScalar();
    }

    public static T Show<T>(T window) where T : Window
    {
        window.Show();
        Dispatcher.UIThread.RunJobs();
        return window;
    }
}
