/*
 * Checks that InstanceMetadataService.GetMetadata maps each provider's payload onto the same
 * metadata fields: a hub record, the legacy and legacy v2 JSON endpoints, and plain configuration.
 * The legacy tests show config values filling in or overriding what the server sends, and the
 * config test shows a wildcard id being matched.
 */
using BelroNia.Game.InstanceServer;

namespace BelroNia.Tests;

public class InstanceMetadataTests
{
    [Fact]
    public async Task BelroNiaHub()
    {
        using var server = new TestServer();
        // The notice holds non-ASCII text, so the test also checks that it survives
        // deserialization.
        server.SetJson("/hub/servers/main", new
        {
            id = "main", startVersion = "1.20.1", enableSRVResolving = true, notice = "공지",
            quickMultiplayerServer = "play.example", lastUpdatedAt = "2026-01-02T03:04:05+00:00"
        });
        using var launcher = new TestLauncher(server, $$""" "BelroNiaHub": [ { "Id": "main", "BaseUrl": "{{server.Url}}/hub" } ] """);

        var metadata = await launcher.Get<InstanceMetadataService>().GetMetadata("main");

        Assert.Equal(("1.20.1", true, "공지", "play.example"),
            (metadata!.StartVersion, metadata.EnableSRVResolving, metadata.Notice, metadata.QuickMultiplayerServer));
        Assert.Equal(new DateTimeOffset(2026, 1, 2, 3, 4, 5, TimeSpan.Zero), metadata.LastUpdatedAt);
        // An id with no configured source yields null instead of throwing.
        Assert.Null(await launcher.Get<InstanceMetadataService>().GetMetadata("other"));
    }

    [Fact]
    public async Task LegacyServerTakesSrvResolvingFromTheConfig()
    {
        using var server = new TestServer();
        // This payload carries no SRV flag, so EnableSRVResolving can only come from the config
        // entry, and gameServerIp is mapped to QuickMultiplayerServer.
        server.SetJson("/legacy.json", new
        {
            lastInfoUpdate = "2026-01-02T00:00:00+00:00",
            launcher = new { startVersion = "1.12.2", gameServerIp = "legacy.example:25570" }
        });
        using var launcher = new TestLauncher(server,
            $$""" "LegacyBelroNiaServer": [ { "Id": "main", "Endpoint": "{{server.Url}}/legacy.json", "EnableSRVResolving": true } ] """);

        var metadata = await launcher.Get<InstanceMetadataService>().GetMetadata("main");

        Assert.Equal(("main", "1.12.2", "legacy.example:25570", true),
            (metadata!.Id, metadata.StartVersion, metadata.QuickMultiplayerServer, metadata.EnableSRVResolving));
    }

    /// <summary>
    /// The first case adds no overrides and keeps the server's values; the second appends config
    /// properties, which win over the server for version, ip and SRV flag.
    /// </summary>
    [Theory]
    [InlineData("", "1.19", "v2.example", false)]
    [InlineData(""", "StartVersion": "1.20", "GameServerIp": "config.example", "EnableSRVResolving": true""", "1.20", "config.example", true)]
    public async Task LegacyServerV2AndItsConfigOverrides(string overrides, string version, string ip, bool srv)
    {
        using var server = new TestServer();
        server.SetJson("/v2/main.json", new
        {
            launcher = new { startVersion = "1.19", gameServerIp = "v2.example", enableSRVResolving = false },
            files = new { lastUpdate = "2026-03-01T00:00:00+00:00", files = Array.Empty<object>() }
        });
        using var launcher = new TestLauncher(server,
            $$""" "LegacyBelroNiaServerV2": [ { "Id": "main", "Endpoint": "{{server.Url}}/v2" {{overrides}} } ] """);

        var metadata = await launcher.Get<InstanceMetadataService>().GetMetadata("main");

        Assert.Equal((version, ip, srv), (metadata!.StartVersion, metadata.QuickMultiplayerServer, metadata.EnableSRVResolving));
        // LastUpdatedAt comes from files.lastUpdate, since the v2 payload has no lastInfoUpdate.
        Assert.Equal(new DateTimeOffset(2026, 3, 1, 0, 0, 0, TimeSpan.Zero), metadata.LastUpdatedAt);
    }

    [Fact]
    public async Task ConfigProvider()
    {
        using var server = new TestServer();
        using var launcher = new TestLauncher(server,
            """ "InstanceMetadata": [ { "Id": "main-*", "StartVersion": "1.21", "Notice": "hello", "QuickMultiplayerServer": "cfg.example" } ] """);

        // main-* matches main-2, and the returned Id is the requested id, not the pattern.
        var metadata = await launcher.Get<InstanceMetadataService>().GetMetadata("main-2");

        Assert.Equal(("main-2", "1.21", "hello", "cfg.example"),
            (metadata!.Id, metadata.StartVersion, metadata.Notice, metadata.QuickMultiplayerServer));
    }
}
