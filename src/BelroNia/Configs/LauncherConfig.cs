/*
 * Bound launcher settings section whose key is Name. LauncherName and LauncherVersion are required
 * and shown on the about page, and LauncherName also forms the app mutex name.
 */
using System.ComponentModel.DataAnnotations;

namespace BelroNia.Configs;

public class LauncherConfig
{
    public const string Name = "Launcher";

    [Required]
    public string LauncherName { get; set; } = "";

    [Required]
    public string LauncherVersion { get; set; } = "";

    public bool UseAppMutex { get; set; }

    // LauncherPage, SimpleLauncherPage or OverlayLauncherPage
    public string? StartPage { get; set; }
}
