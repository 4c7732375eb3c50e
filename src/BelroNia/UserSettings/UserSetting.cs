/*
 * User preferences: error reporting, the sign-in handler, the Xmx and Xms values (4096 and 1024 by
 * default), screen size, extra JVM arguments and switches for optional game features.
 */
namespace BelroNia.UserSettings;

public class UserSetting
{
    public string? InstallId { get; set; }
    public string? AuthenticationHandler { get; set; }
    public bool ReportError { get; set; } = true;

    public int Xmx { get; set; } = 4096;
    public int Xms { get; set; } = 1024;
    public int ScreenWidth { get; set; }
    public int ScreenHeight { get; set; }
    public bool Fullscreen { get; set; }
    public string? JVMArguments { get; set; }
    public bool UseQuickMultiplay { get; set; } = true;
    public bool UseResourcePacks { get; set; } = true;
    public bool PatchServerDat { get; set; } = true;
}
