/*
 * Checks that each status client turns its service's JSON into the same online flag, MOTD and
 * player counts. A fake handler is swapped into the named HTTP client, so no network is touched.
 * TestLauncher builds the container, the configure callback replaces the primary handler and adds
 * the two extra clients, and a local helper reduces each result to a tuple for comparison.
 */
using System.Net;
using BelroNia.MinecraftServerStatusClients;
using Microsoft.Extensions.DependencyInjection;

namespace BelroNia.Tests;

public class StatusClientTests
{
    // stands in for the status services on the program's named client
    private class ServiceHandler : HttpMessageHandler
    {
        /// <summary>
        /// Answers by exact URL match, so a changed host, path prefix or trailing slash in a client
        /// falls to the 404 branch.
        /// </summary>
        protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            var url = request.RequestUri!.ToString();
            var json = url switch
            {
                "https://mcstatus.evnonia.kr/java/play.example" =>
                    """{"result":true,"status":{"players":{"online":3,"max":20},"motd":{"clean":"alphabet"}}}""",
                "https://api.mcsrvstat.us/3/play.example" =>
                    """{"online":true,"motd":{"clean":["line1","line2"]},"players":{"online":4,"max":30}}""",
                "https://api.mcstatus.io/v2/status/java/play.example" =>
                    """{"online":true,"players":{"online":5,"max":40},"motd":{"clean":"mcstatus"}}""",
                _ => null
            };
            return Task.FromResult(json == null
                ? new HttpResponseMessage(HttpStatusCode.NotFound)
                : new HttpResponseMessage(HttpStatusCode.OK) { Content = new StringContent(json) });
        }
    }

    [Fact]
    public async Task EachClientParsesItsService()
    {
        using var server = new TestServer();
        using var launcher = new TestLauncher(server, configure: services =>
        {
            // Runs after TestLauncher's own registrations, so this handler sits at the bottom of
            // the named client's pipeline and the clients built on that name reach ServiceHandler.
            services.AddHttpClient(HttpClientExtensions.PollyClientName).ConfigurePrimaryHttpMessageHandler(() => new ServiceHandler());
            services.AddTransient<MCSrvStatClient>();
            services.AddTransient<McStatusIoClient>();
        });

        async Task<(bool, string?, int, int)> status(IMinecraftServerStatusClient client)
        {
            var s = await client.GetServerStatus("play.example");
            return (s.Online, s.Motd, s.Players!.Online, s.Players.Max);
        }

        // The default status client is the AlphabetMcStatusClient that TestLauncher registers,
        // since configure adds no other IMinecraftServerStatusClient.
        Assert.Equal((true, "alphabet", 3, 20), await status(launcher.Get<IMinecraftServerStatusClient>()));
        // The MOTD arrives as the array ["line1","line2"] and is expected joined with one space as
        // "line1 line2".
        Assert.Equal((true, "line1 line2", 4, 30), await status(launcher.Get<MCSrvStatClient>()));
        Assert.Equal((true, "mcstatus", 5, 40), await status(launcher.Get<McStatusIoClient>()));
        // An unlisted host gets 404, and the client must throw rather than return an offline
        // status.
        await Assert.ThrowsAsync<HttpRequestException>(() => launcher.Get<MCSrvStatClient>().GetServerStatus("down.example"));
    }
}
