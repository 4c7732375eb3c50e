/*
 * Drives the other patchers through GamePatcherService against a loopback TestServer and a
 * temporary game directory, one test per patcher. VersionJson, Sha1 and LoggerConfig are internal
 * so that the launch tests can reuse the same version file and logger settings. The checks cover
 * installing a version's client jar and library with progress counts, a zip applied once per
 * PatchVersion, key merges into options.txt, server resource pack entries, a servers.dat built by
 * hand, and logger and embedded resource files verified by SHA-1.
 */
using System.Buffers.Binary;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using BelroNia.Game.Patch;
using CmlLib.Core.Installers;
using FishSyncClient.Progress;

namespace BelroNia.Tests;

public class GamePatcherTests
{
    // versions/1.20/1.20.json in Mojang's format, its client jar and library on the loopback server
    internal static string VersionJson(TestServer server) => JsonSerializer.Serialize(new
    {
        id = "1.20",
        mainClass = "net.minecraft.client.main.Main",
        downloads = new { client = server.File("client.jar", "client") },
        libraries = new[] { new { downloads = new { artifact = server.File("com/example/lib.jar", "library") } } },
        arguments = new
        {
            game = new object[] { "--username", "${auth_player_name}", "--uuid", "${auth_uuid}", "--accessToken", "${auth_access_token}",
                "--version", "${version_name}", "--gameDir", "${game_directory}", new { rules = Array.Empty<object>(), value = "--demo" } },
            jvm = new[] { "-cp", "${classpath}" }
        },
        logging = new { client = new { argument = "-Dlog4j.configurationFile=${path}", file = new { id = "client-1.12.xml" } } }
    });

    /// <summary>
    /// The version json is written locally, so the patcher reads it from disk and downloads only
    /// the client jar and the library it names.
    /// </summary>
    [Fact]
    public async Task CmlLibMinecraftPatcherInstallsTheVersionFiles()
    {
        using var server = new TestServer();
        using var launcher = new TestLauncher(server, """ "InstanceMetadata": [ { "Id": "main", "StartVersion": "1.20" } ] """);
        launcher.WriteGameFile("versions/1.20/1.20.json", VersionJson(server));
        var messages = new List<PatchEventArgs>();
        var bytes = new List<ByteProgress>();

        await launcher.Get<GamePatcherService>().Patch("main", ["CmlLibMinecraftPatcher"],
            new SyncProgress<PatchEventArgs>(messages.Add), new SyncProgress<ByteProgress>(bytes.Add), CancellationToken.None);

        Assert.Equal("client", File.ReadAllText(launcher.GamePath("versions/1.20/1.20.jar")));
        Assert.Equal("library", File.ReadAllText(launcher.GamePath("libraries/com/example/lib.jar")));
        // The last task report shows two tasks, both done.
        Assert.Equal((2, 2), (messages[^1].TotalTasks, messages[^1].ProgressedTasks));
        // The final byte report is 13 of 13, the length of "client" plus "library" (6 + 7).
        Assert.Equal(new ByteProgress(13, 13), bytes[^1]);
    }

    [Fact]
    public async Task ZipPatcherAppliesOncePerPatchVersion()
    {
        using var server = new TestServer();
        using var launcher = new TestLauncher(server, """
            "ZipPatch": [ { "Id": "main", "PatchVersion": "1", "ResourceKey": "patch.zip", "Includes": [ "config/**" ], "Excludes": [ "config/keep.txt" ] } ]
            """);
        launcher.WriteGameFile("config/old.txt", "old");
        launcher.WriteGameFile("config/keep.txt", "keep");
        launcher.WriteGameFile("mods/own.jar", "own");
        var patcher = launcher.Get<GamePatcherService>().GetRequiredGamePatcher("ZipPatcher");

        Assert.True(await patcher.CheckNewVersion("main"));
        await launcher.Patch("ZipPatcher");

        Assert.False(File.Exists(launcher.GamePath("config/old.txt")));
        Assert.True(File.Exists(launcher.GamePath("config/keep.txt")));
        Assert.True(File.Exists(launcher.GamePath("mods/own.jar")));
        Assert.Equal("patched", File.ReadAllText(launcher.GamePath("config/patched.txt")));
        // The configured PatchVersion string becomes the stored current version.
        Assert.Equal("1", await launcher.Get<PatchVersionService>().GetCurrentVersion("main"));

        // Deleting a patched file and patching again shows that the zip is not reapplied while the
        // stored version equals PatchVersion.
        File.Delete(launcher.GamePath("config/patched.txt"));
        await launcher.Patch("ZipPatcher");
        Assert.False(File.Exists(launcher.GamePath("config/patched.txt")));
    }

    /// <summary>
    /// Patching twice checks that the merge does not repeat itself: lang keeps its line with the
    /// new value ko_kr, fov is left alone, and gamma is appended once at the end.
    /// </summary>
    [Fact]
    public async Task MinecraftOptionPatcherUpdatesOptionsTxt()
    {
        using var server = new TestServer();
        using var launcher = new TestLauncher(server, """
            "MinecraftOption": [ { "Id": "main", "Options": { "lang": "ko_kr", "gamma": "1.0" } } ]
            """);
        launcher.WriteGameFile("options.txt", "lang:en_us\nfov:0.5\n");

        await launcher.Patch("MinecraftOptionPatcher");
        await launcher.Patch("MinecraftOptionPatcher");

        Assert.Equal(new[] { "lang:ko_kr", "fov:0.5", "gamma:1.0" }, File.ReadAllLines(launcher.GamePath("options.txt")));
    }

    /// <summary>
    /// options.txt starts with +server.zip ahead of a local pack whose name holds a comma and a
    /// space; with the setting on, the server pack ends up after the local one, and with it off the
    /// server pack is dropped.
    /// </summary>
    [Theory]
    [InlineData(true, "[\"local, 1.zip\",\"+server.zip\"]")]
    [InlineData(false, "[\"local, 1.zip\"]")]
    public async Task ResourcePackOptionPatcherAddsServerPacksWhenEnabled(bool useResourcePacks, string expected)
    {
        using var server = new TestServer();
        // other.zip is in the bucket too, yet it appears in neither expected line.
        server.SetJson("/buckets/main/files", new
        {
            lastUpdated = "2026-05-01T00:00:00+00:00",
            files = new[] { server.File("resourcepacks/+server.zip", "pack"), server.File("resourcepacks/other.zip", "pack") }
        });
        using var launcher = new TestLauncher(server, $$""" "FishSyncServer": [ { "Id": "main", "Host": "{{server.Url}}" } ] """);
        launcher.Setting.UseResourcePacks = useResourcePacks;
        launcher.WriteGameFile("options.txt", "resourcePacks:[\"+server.zip\",\"local, 1.zip\"]\n");

        await launcher.Patch("MinecraftResourcePackOptionPatcher");

        Assert.Equal("resourcePacks:" + expected, File.ReadAllLines(launcher.GamePath("options.txt")).Single());
    }

    /// <summary>
    /// The instance id becomes the entry name and QuickMultiplayerServer its ip; the solo instance
    /// has none configured.
    /// </summary>
    [Fact]
    public async Task ServersDatPatcherWritesTheQuickMultiplayerServer()
    {
        using var server = new TestServer();
        using var launcher = new TestLauncher(server, """
            "InstanceMetadata": [ { "Id": "main", "QuickMultiplayerServer": "play.example" }, { "Id": "solo" } ]
            """);

        await launcher.Patch("MinecraftServersDatPatcher");

        // The expected file is built byte by byte: tag writes a type byte and then a name through
        // str.
        var expected = new MemoryStream();
        void tag(byte type, string name)
        {
            expected.WriteByte(type);
            str(name);
        }
        void str(string value)
        {
            var bytes = Encoding.UTF8.GetBytes(value);
            // Two-byte length, high byte first and then low byte; "servers" (7 bytes) is written
            // as 0, 7.
            expected.Write([(byte)(bytes.Length >> 8), (byte)bytes.Length]);
            expected.Write(bytes);
        }
        tag(10, "");
        tag(9, "servers");
        expected.Write([10, 0, 0, 0, 1]);
        tag(8, "ip");
        str("play.example");
        tag(8, "name");
        str("main");
        tag(1, "acceptTextures");
        expected.Write([1, 0, 0]);
        Assert.Equal(expected.ToArray(), File.ReadAllBytes(launcher.GamePath("servers.dat")));

        // skipped when the setting is off, or the instance has no server
        File.Delete(launcher.GamePath("servers.dat"));
        launcher.Setting.PatchServerDat = false;
        await launcher.Patch("MinecraftServersDatPatcher");
        launcher.Setting.PatchServerDat = true;
        // solo has no quick server, so no servers.dat appears in its own directory under instances
        // either.
        await launcher.Get<GamePatcherService>().Patch("solo", ["MinecraftServersDatPatcher"], null, null, CancellationToken.None);
        Assert.False(File.Exists(launcher.GamePath("servers.dat")));
        Assert.False(File.Exists(Path.Combine(launcher.BasePath, "instances", "solo", "servers.dat")));
    }

    /// <summary>
    /// Lowercase hex SHA-1 of a file's bytes, in the same form the configs carry as Sha1Checksum.
    /// </summary>
    internal static string Sha1(string path) =>
        Convert.ToHexString(SHA1.HashData(File.ReadAllBytes(path))).ToLowerInvariant();

    /// <summary>
    /// Logger fragment shared with the launch tests: a JVM argument with a ${path} placeholder, the
    /// log file id, and the embedded log4j.xml with its expected checksum.
    /// </summary>
    internal static string LoggerConfig(string sha1) => $$"""
        "MinecraftLogger": [ { "Id": "main",
          "Logger": { "Argument": "-Dlog4j.configurationFile=${path}", "LogFile": { "Id": "client-1.12.xml" } },
          "File": { "Key": "log4j.xml", "Sha1Checksum": "{{sha1}}" } } ]
        """;

    [Fact]
    public async Task LoggerAndEmbeddedResourcePatchersWriteTheirFiles()
    {
        // The checksum is taken from the test assembly's own embedded log4j.xml, so the configured
        // value matches that resource.
        var sha1 = Convert.ToHexString(SHA1.HashData(typeof(TestLauncher).Assembly.GetManifestResourceStream("log4j.xml")!)).ToLowerInvariant();
        using var server = new TestServer();
        // This second fragment is a plain raw string, so {{sha1}} stays literal text until Replace
        // substitutes it.
        using var launcher = new TestLauncher(server, LoggerConfig(sha1) + """
            , "EmbeddedResource": [ { "Id": "main", "Items": [ { "Path": "config/log4j.xml", "Key": "log4j.xml", "Sha1Checksum": "{{sha1}}" } ] } ]
            """.Replace("{{sha1}}", sha1));

        await launcher.Patch("MinecraftLoggerPatcher", "EmbeddedResourcePatcher");
        Assert.Equal(sha1, Sha1(launcher.GamePath("assets/log_configs/client-1.12.xml")));
        Assert.Equal(sha1, Sha1(launcher.GamePath("config/log4j.xml")));

        // The overwritten file no longer matches its checksum, so the embedded resource patcher
        // writes it again.
        launcher.WriteGameFile("config/log4j.xml", "changed");
        await launcher.Patch("EmbeddedResourcePatcher");
        Assert.Equal(sha1, Sha1(launcher.GamePath("config/log4j.xml")));
    }
}
