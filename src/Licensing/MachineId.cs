namespace ShopManager;

/// <summary>
/// This device's id: made once, then kept beside the database so it stays the same from run to
/// run.
/// </summary>
public static class MachineId
{
    private static readonly string IdPath = Path.Combine(
        Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "ShopManager", "device.id");

    public static string Get()
    {
        if (File.Exists(IdPath))
            return File.ReadAllText(IdPath).Trim();

        Directory.CreateDirectory(Path.GetDirectoryName(IdPath)!);
        string id = Guid.NewGuid().ToString("N");
        File.WriteAllText(IdPath, id);
        return id;
    }
}
