using System.Text.Json;
using BelroNia.Services;

namespace BelroNia.UserSettings;

// kept as JSON in the launcher's data directory; saved when the program stops (the container disposes it)
public class JsonUserSettingService<T> : IUserSettingService, IDisposable
    where T : UserSetting, new()
{
    private readonly string _path;

    public JsonUserSettingService(ILauncherPath launcherPath)
    {
        var dir = launcherPath.GetDataDirectory();
        Directory.CreateDirectory(dir);
        _path = Path.Combine(dir, "settings.json");

        // Invalid JSON throws here; a file holding null gives defaults.
        Value = File.Exists(_path)
            ? JsonSerializer.Deserialize<T>(File.ReadAllText(_path)) ?? new T()
            : new T();
        // Made once, then kept through the save on dispose.
        Value.InstallId ??= Guid.NewGuid().ToString();
    }

    public UserSetting Value { get; }

    public void Dispose()
    {
        // Cast back to T so properties of a subclass are written too.
        File.WriteAllText(_path, JsonSerializer.Serialize((T)Value));
    }
}
