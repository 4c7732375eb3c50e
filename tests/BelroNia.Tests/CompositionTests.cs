/*
 * Builds the launcher's service container against a test server and checks that the services the
 * pages use resolve, that instances come from configuration, and that a missing required setting
 * fails validation.
 */
using BelroNia.Configs;
using BelroNia.ErrorReporter;
using BelroNia.Game.Instance;
using BelroNia.Game.InstanceServer;
using BelroNia.Game.Launcher;
using BelroNia.Game.Patch;
using BelroNia.Services;
using BelroNia.Sessions;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Options;

namespace BelroNia.Tests;

public class CompositionTests
{
    /// <summary>
    /// Two instances: a fixed id with two patchers, and a glob id "event-*" that any matching id
    /// resolves to.
    /// </summary>
    private const string Instances = """
        "Instances": [
          { "Id": "main", "DisplayName": "Main", "PatcherType": [ "FishSyncPatcher", "ZipPatcher" ], "LauncherType": "AuthYouMinecraftLauncher" },
          { "Id": "event-*", "PatcherType": [ "CmlLibMinecraftPatcher" ], "LauncherType": "CmlLibMinecraftLauncher" }
        ]
        """;

    [Fact]
    public void EveryServiceThePagesUseResolves()
    {
        using var server = new TestServer();
        using var launcher = new TestLauncher(server, Instances);

        launcher.Get<GamePatcherService>();
        launcher.Get<GameLauncherService>();
        launcher.Get<GameInstanceService>();
        launcher.Get<InstanceMetadataService>();
        launcher.Get<MinecraftSessionService>();
        launcher.Get<ErrorTraceService>();
        launcher.Get<PatchVersionService>();
        launcher.Get<MetricSender>();
        launcher.Get<NaverCafeService>();
        launcher.Get<BelroNia.Updater.ILauncherUpdater>();
        // Assert.All runs the lookup for every name and fails the test if any lookup throws, so
        // each patcher and launcher type named here must be known to its service.
        Assert.All(new[] { "FishSyncPatcher", "CmlLibMinecraftPatcher", "ZipPatcher", "MinecraftLoggerPatcher", "MinecraftOptionPatcher",
                "MinecraftResourcePackOptionPatcher", "MinecraftServersDatPatcher", "EmbeddedResourcePatcher" },
            name => launcher.Get<GamePatcherService>().GetRequiredGamePatcher(name));
        Assert.All(new[] { "CmlLibMinecraftLauncher", "AuthYouMinecraftLauncher" },
            name => launcher.Get<GameLauncherService>().GetRequiredLauncher(name));
    }

    [Fact]
    public async Task InstancesComeFromTheConfiguration()
    {
        using var server = new TestServer();
        using var launcher = new TestLauncher(server, Instances);
        var instances = launcher.Get<GameInstanceService>();

        // The first configured entry, "main", is expected as the first instance, with its patchers
        // in their configured order.
        var first = await instances.GetFirstInstance();
        Assert.Equal(("main", "Main", "AuthYouMinecraftLauncher"), (first.Id, first.DisplayName, first.LauncherType));
        Assert.Equal(new[] { "FishSyncPatcher", "ZipPatcher" }, first.Patchers);

        // a glob id matches, and the instance keeps the asked id
        var glob = await instances.GetInstance("event-1");
        Assert.Equal(("event-1", "event-*"), (glob!.Id, glob.DisplayName));
        // An id that matches no entry gives null from the instance service, while the config
        // collection's required lookup throws KeyNotFoundException.
        Assert.Null(await instances.GetInstance("other"));
        Assert.Throws<KeyNotFoundException>(() => launcher.Get<IConfigCollection<InstanceConfig>>().GetRequiredConfig("other"));
    }

    [Fact]
    public void MissingRequiredConfigThrows()
    {
        using var server = new TestServer();
        // An empty BasePath is expected to fail options validation once ILauncherPath is resolved.
        using var launcher = new TestLauncher(server, """ "LauncherPath": { "BasePath": "" } """);

        Assert.Throws<OptionsValidationException>(() => launcher.Get<ILauncherPath>());
    }
}
