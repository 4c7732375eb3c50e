/*
 * Exercises FishSyncPatcher against a loopback TestServer and checks that it downloads listed
 * files, removes unlisted ones and records a version. The source helper publishes one file list
 * through any of six configuration routes and returns the JSON fragment that TestLauncher takes as
 * configuration, so the theory can run the same assertions over every route. The remaining tests
 * cover a version published while ForcePatch is installing, AlwaysUpdates and Excludes globs when
 * the version is unchanged, the legacy whitelist, and hub entries whose update server type is none
 * or unrecognized.
 */
using BelroNia.Game.Patch;
using ZiggyCreatures.Caching.Fusion;

namespace BelroNia.Tests;

public class FishSyncPatcherTests
{
    /// <summary>
    /// Shared timestamp written into every payload that source builds, under lastInfoUpdate,
    /// lastUpdate or lastUpdated depending on the format.
    /// </summary>
    private const string LastUpdate = "2026-05-01T00:00:00+00:00";

    // serves the file list through one sync source and returns its configuration
    private static string source(TestServer server, string kind, object[] files, object? launcherInfo = null)
    {
        // v1 is the legacy payload shape, with an info timestamp, a launcher block and a nested
        // files object; hub-legacy, hub-hub and legacy serve it as is, while legacy-v2 serves the
        // same content without lastInfoUpdate.
        var v1 = new { lastInfoUpdate = LastUpdate, launcher = launcherInfo ?? new { }, files = new { lastUpdate = LastUpdate, files } };
        // The $$ raw string keeps single braces as literal JSON, so only the double-braced server
        // URL is interpolated.
        var hub = $$""" "BelroNiaHub": [ { "Id": "main", "BaseUrl": "{{server.Url}}/hub" } ] """;
        // Each hub-* kind points the hub record for main at a different updateServerType and
        // serves the payload under the path that type reads; any kind not listed falls to the
        // plain FishSyncServer route.
        switch (kind)
        {
            case "hub-legacy":
                server.SetJson("/hub/servers/main", new { id = "main", updateServerType = "legacy", updateServerUrl = server.Url + "/legacy.json" });
                server.SetJson("/legacy.json", v1);
                return hub;
            case "hub-hub":
                server.SetJson("/hub/servers/main", new { id = "main", updateServerType = "hub", updateServerUrl = server.Url + "/hubfiles" });
                // For the hub type the payload sits at the instance id plus .json under
                // updateServerUrl.
                server.SetJson("/hubfiles/main.json", v1);
                return hub;
            case "hub-fish":
                // For the fish type the bucket name comes from updateServerId, so the files live
                // under /buckets/bucket and not /buckets/main.
                server.SetJson("/hub/servers/main", new { id = "main", updateServerType = "fish", updateServerUrl = server.Url, updateServerId = "bucket" });
                server.SetJson("/buckets/bucket/files", new { lastUpdated = LastUpdate, files });
                return hub;
            case "legacy":
                server.SetJson("/legacy.json", v1);
                return $$""" "LegacyBelroNiaServer": [ { "Id": "main", "Endpoint": "{{server.Url}}/legacy.json" } ] """;
            case "legacy-v2":
                // The v2 endpoint is a folder, and main.json is served under it.
                server.SetJson("/v2/main.json", new { launcher = launcherInfo ?? new { }, files = new { lastUpdate = LastUpdate, files } });
                return $$""" "LegacyBelroNiaServerV2": [ { "Id": "main", "Endpoint": "{{server.Url}}/v2" } ] """;
            default:
                // Without a hub, the bucket name is the instance id.
                server.SetJson("/buckets/main/files", new { lastUpdated = LastUpdate, files });
                return $$""" "FishSyncServer": [ { "Id": "main", "Host": "{{server.Url}}" } ] """;
        }
    }

    /// <summary>
    /// Each route starts from a stale config/b.txt and an unlisted mods/old.jar; after a patch the
    /// listed files match the server, the extra file is gone, CheckNewVersion turns false and a
    /// non-empty current version is stored.
    /// </summary>
    [Theory]
    [InlineData("hub-legacy")]
    [InlineData("hub-hub")]
    [InlineData("hub-fish")]
    [InlineData("legacy")]
    [InlineData("legacy-v2")]
    [InlineData("fish")]
    public async Task NewVersionDownloadsAndDeletes(string kind)
    {
        using var server = new TestServer();
        var files = new[] { server.File("mods/a.jar", "A"), server.File("config/b.txt", "B") };
        using var launcher = new TestLauncher(server, source(server, kind, files));
        launcher.WriteGameFile("config/b.txt", "changed");
        launcher.WriteGameFile("mods/old.jar", "extra");
        var patcher = launcher.Get<GamePatcherService>().GetRequiredGamePatcher("FishSyncPatcher");

        // A fresh game directory reports a new version before anything is patched.
        Assert.True(await patcher.CheckNewVersion("main"));
        await launcher.Patch("FishSyncPatcher");

        Assert.Equal("A", File.ReadAllText(launcher.GamePath("mods/a.jar")));
        Assert.Equal("B", File.ReadAllText(launcher.GamePath("config/b.txt")));
        Assert.False(File.Exists(launcher.GamePath("mods/old.jar")));
        Assert.False(await patcher.CheckNewVersion("main"));
        Assert.NotEqual("", await launcher.Get<PatchVersionService>().GetCurrentVersion("main"));
    }

    [Fact]
    public async Task ForcePatchKeepsTheVersionItInstalled()
    {
        using var server = new TestServer();
        using var launcher = new TestLauncher(server, source(server, "fish", [server.File("mods/a.jar", "A")]));
        var patchers = launcher.Get<GamePatcherService>();

        // the server publishes a new version once the files of the old one are being installed
        var published = false;
        // Only the first progress report swaps the bucket contents; the flag makes every later
        // report return early.
        var message = new CmlLib.Core.Installers.SyncProgress<PatchEventArgs>(_ =>
        {
            if (published)
                return;
            published = true;
            server.SetJson("/buckets/main/files", new { lastUpdated = "2026-06-01T00:00:00+00:00", files = new[] { server.File("mods/b.jar", "B") } });
            // Clearing the cache makes the next version check reach the server instead of reusing
            // the list fetched for the install.
            launcher.Get<IFusionCache>().Clear();
        });
        await patchers.ForcePatch("main", ["FishSyncPatcher"], message, null, CancellationToken.None);

        // The old list's file is installed, and the stored version stays the one the patch began
        // with, so the newer server list still counts as new.
        Assert.True(File.Exists(launcher.GamePath("mods/a.jar")));
        Assert.True(await patchers.GetRequiredGamePatcher("FishSyncPatcher").CheckNewVersion("main"));
    }

    [Fact]
    public async Task SameVersionUpdatesOnlyAlwaysUpdatesAndKeepsExcludes()
    {
        using var server = new TestServer();
        var files = new[] { server.File("mods/a.jar", "A"), server.File("config/b.txt", "B") };
        // source is called only to publish the files, and its returned fragment is replaced by one
        // that carries the glob options.
        source(server, "legacy-v2", files);
        using var launcher = new TestLauncher(server, $$"""
            "LegacyBelroNiaServerV2": [ { "Id": "main", "Endpoint": "{{server.Url}}/v2", "AlwaysUpdates": [ "config/**" ], "Excludes": [ "saves/**" ] } ]
            """);
        // An excluded file written before the first patch survives it.
        launcher.WriteGameFile("saves/world.dat", "world");
        await launcher.Patch("FishSyncPatcher");
        Assert.True(File.Exists(launcher.GamePath("saves/world.dat")));

        // same sizes, other contents: only the AlwaysUpdates file is compared in full
        launcher.WriteGameFile("config/b.txt", "X");
        launcher.WriteGameFile("mods/a.jar", "Z");
        launcher.WriteGameFile("config/extra.txt", "extra");
        launcher.WriteGameFile("mods/extra.jar", "extra");
        // The version is unchanged on this patch, so mods/a.jar (same size, other content) and
        // mods/extra.jar stay as they are, while under config/ the content is restored and the
        // unlisted extra file is removed.
        await launcher.Patch("FishSyncPatcher");

        Assert.Equal("B", File.ReadAllText(launcher.GamePath("config/b.txt")));
        Assert.Equal("Z", File.ReadAllText(launcher.GamePath("mods/a.jar")));
        Assert.False(File.Exists(launcher.GamePath("config/extra.txt")));
        Assert.True(File.Exists(launcher.GamePath("mods/extra.jar")));
        Assert.True(File.Exists(launcher.GamePath("saves/world.dat")));
    }

    /// <summary>
    /// The launcher block's whitelistDirs and whitelistFiles keep those paths on a new version,
    /// while other unlisted files are still deleted.
    /// </summary>
    [Fact]
    public async Task LegacyWhitelistIsKeptOnNewVersion()
    {
        using var server = new TestServer();
        var files = new[] { server.File("mods/a.jar", "A") };
        using var launcher = new TestLauncher(server, source(server, "legacy", files,
            new { whitelistDirs = new[] { "saves" }, whitelistFiles = new[] { "options.txt" } }));
        launcher.WriteGameFile("saves/world.dat", "world");
        launcher.WriteGameFile("options.txt", "lang:ko_kr");
        launcher.WriteGameFile("mods/old.jar", "old");

        await launcher.Patch("FishSyncPatcher");

        Assert.True(File.Exists(launcher.GamePath("saves/world.dat")));
        Assert.True(File.Exists(launcher.GamePath("options.txt")));
        Assert.False(File.Exists(launcher.GamePath("mods/old.jar")));
    }

    /// <summary>
    /// Hub type none patches nothing and leaves local files alone, an unrecognized type throws
    /// InvalidOperationException, and with no source configured the check throws
    /// KeyNotFoundException.
    /// </summary>
    [Fact]
    public async Task HubWithoutUpdateServerSyncsNothingAndUnknownTypeThrows()
    {
        using var server = new TestServer();
        server.SetJson("/hub/servers/main", new { id = "main", updateServerType = "none" });
        server.SetJson("/hub/servers/other", new { id = "other", updateServerType = "ftp" });
        using var launcher = new TestLauncher(server,
            $$""" "BelroNiaHub": [ { "Id": "*", "BaseUrl": "{{server.Url}}/hub" } ] """);
        launcher.WriteGameFile("mods/own.jar", "own");

        await launcher.Patch("FishSyncPatcher");

        Assert.True(File.Exists(launcher.GamePath("mods/own.jar")));
        await Assert.ThrowsAsync<InvalidOperationException>(() =>
            launcher.Get<GamePatcherService>().Patch("other", ["FishSyncPatcher"], null, null, CancellationToken.None));
        // A launcher with no configuration fragment has no sync source for main.
        using var unconfigured = new TestLauncher(server);
        await Assert.ThrowsAsync<KeyNotFoundException>(async () =>
            await unconfigured.Get<GamePatcherService>().GetRequiredGamePatcher("FishSyncPatcher").CheckNewVersion("main"));
    }
}
