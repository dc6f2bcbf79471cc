using System.Reflection;
using Avalonia;
using Avalonia.Controls.Platform;

namespace ShopManager.Tests;

/// <summary>
/// Stands in for the desktop's file dialog: every open-file dialog picks the file given to Use.
/// </summary>
public class PickedFile : DispatchProxy
{
    private string _path = "";

    public static void Use(string path)
    {
        var dialogs = DispatchProxy.Create<ISystemDialogImpl, PickedFile>();
        ((PickedFile)(object)dialogs)._path = path;
        // The locator's binding API is left out of Avalonia's reference assemblies.
        var locator = typeof(AvaloniaLocator).GetProperty("CurrentMutable")!.GetValue(null)!;
        var binding = locator.GetType().GetMethod("Bind")!.MakeGenericMethod(typeof(ISystemDialogImpl)).Invoke(locator, null)!;
        binding.GetType().GetMethod("ToConstant")!.MakeGenericMethod(typeof(ISystemDialogImpl)).Invoke(binding, new object[] { dialogs });
    }

    protected override object? Invoke(MethodInfo? targetMethod, object?[]? args) =>
        targetMethod!.Name == "ShowFileDialogAsync" ? Task.FromResult<string[]?>(new[] { _path }) : throw new NotSupportedException();
}
