// Replacement for the unserved CmlLib.Core package: the fields of Mojang's version file that this launcher uses.
using System.Text.Json;

namespace CmlLib.Core.Version;

public class MFileMetadata
{
    public string? Id { get; set; }
    public string? Path { get; set; }
    public string? Url { get; set; }
    public string? Sha1 { get; set; }
    public long Size { get; set; }
}

public class MLogging
{
    public string? Argument { get; set; }
    public MFileMetadata? LogFile { get; set; }
}

public class MinecraftVersion
{
    public required string Id { get; init; }
    public string? MainClass { get; init; }
    public MFileMetadata? Client { get; init; }
    public IReadOnlyList<MFileMetadata> Libraries { get; init; } = [];
    public IReadOnlyList<string> GameArguments { get; init; } = [];
    public IReadOnlyList<string> JvmArguments { get; init; } = [];
    public MLogging? Logging { get; set; }

    internal static MinecraftVersion Parse(JsonElement json)
    {
        // Keeps only libraries that have a downloads.artifact entry, so native classifier
        // downloads are never read.
        return new MinecraftVersion
        {
            Id = json.GetProperty("id").GetString()!,
            MainClass = str(json, "mainClass"),
            Client = json.TryGetProperty("downloads", out var downloads) && downloads.TryGetProperty("client", out var client)
                ? file(client) : null,
            Libraries = json.TryGetProperty("libraries", out var libraries)
                ? libraries.EnumerateArray()
                    .Where(lib => lib.TryGetProperty("downloads", out var d) && d.TryGetProperty("artifact", out _))
                    .Select(lib => file(lib.GetProperty("downloads").GetProperty("artifact")))
                    .ToList()
                : [],
            GameArguments = arguments(json, "game", true),
            JvmArguments = arguments(json, "jvm", false),
            Logging = json.TryGetProperty("logging", out var logging) && logging.TryGetProperty("client", out var logClient)
                ? new MLogging
                {
                    Argument = str(logClient, "argument"),
                    LogFile = logClient.TryGetProperty("file", out var logFile) ? file(logFile) : null
                }
                : null
        };
    }

    private static IReadOnlyList<string> arguments(JsonElement json, string kind, bool legacy)
    {
        // Argument entries that are objects with rules are dropped instead of evaluated, unlike
        // CmlLib, so conditional arguments are never applied.
        if (json.TryGetProperty("arguments", out var args) && args.TryGetProperty(kind, out var list))
            return list.EnumerateArray()
                .Where(arg => arg.ValueKind == JsonValueKind.String)
                .Select(arg => arg.GetString()!)
                .ToList();
        if (legacy && str(json, "minecraftArguments") is { } line)
            return line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        return [];
    }

    private static MFileMetadata file(JsonElement json) => new()
    {
        Id = str(json, "id"),
        Path = str(json, "path"),
        Url = str(json, "url"),
        Sha1 = str(json, "sha1"),
        Size = json.TryGetProperty("size", out var size) ? size.GetInt64() : 0
    };

    private static string? str(JsonElement json, string name) =>
        json.TryGetProperty(name, out var value) && value.ValueKind == JsonValueKind.String ? value.GetString() : null;
}
