/*
 * Entry that pairs a game logging setup, which CmlLibLauncherFactory.OverrideLogger applies, with
 * an embedded resource file item.
 */
using CmlLib.Core.Version;

namespace BelroNia.Configs;

[ConfigCollection("MinecraftLogger")]
public class MinecraftLoggerConfig : IConfigCollectionItem
{
    public string Id { get; set; } = "";
    public MLogging Logger { get; set; } = new();
    public EmbeddedResourceItemConfig File { get; set; } = new();
}
