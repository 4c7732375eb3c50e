/*
 * Required updater settings section that names where the latest launcher release is looked up.
 */
using System.ComponentModel.DataAnnotations;

namespace BelroNia.Configs;

public class UpdaterConfig
{
    public const string Name = "Updater";

    // answers {"version": "...", "url": "..."}
    [Required]
    public string LatestVersionUrl { get; set; } = "";
}
