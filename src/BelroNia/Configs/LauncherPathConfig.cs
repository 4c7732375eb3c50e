/*
 * Settings section giving the base folder under which LauncherPath places instance and data
 * directories.
 */
using System.ComponentModel.DataAnnotations;

namespace BelroNia.Configs;

public class LauncherPathConfig
{
    public const string Name = "LauncherPath";

    // environment variables are expanded
    [Required]
    public string BasePath { get; set; } = "";
}
