/*
 * Requests a Java server's status from a public status API, with the address appended to the
 * request path, and maps the online state, clean MOTD and player counts onto
 * MinecraftServerStatus. Field names are bound through JsonPropertyName attributes on the private
 * classes.
 */
using System.Text.Json;
using System.Text.Json.Serialization;

namespace BelroNia.MinecraftServerStatusClients;

public class McStatusIoClient : IMinecraftServerStatusClient
{
    private readonly IHttpClientFactory _httpClientFactory;

    public McStatusIoClient(IHttpClientFactory httpClientFactory)
    {
        _httpClientFactory = httpClientFactory;
    }

    public async Task<MinecraftServerStatus> GetServerStatus(string address)
    {
        using var res = await _httpClientFactory.CreatePollyClient()
            .GetAsync("https://api.mcstatus.io/v2/status/java/" + address);
        // Non-success codes throw HttpRequestException before the body is read.
        res.EnsureSuccessStatusCode();
        await using var resStream = res.Content.ReadAsStream();
        // A JSON null becomes an empty status: offline, with no MOTD and no players.
        var serverStatus = await JsonSerializer.DeserializeAsync<ServerStatus>(resStream) ?? new ServerStatus();

        // Players stays null when the reply has no players object, and Usernames keeps its empty
        // default.
        return new()
        {
            Online = serverStatus.Online,
            Motd = serverStatus.Motd?.Clean,
            Players = serverStatus.Players?.Convert()
        };
    }

    private class ServerStatus
    {
        [JsonPropertyName("online")] public bool Online { get; set; }
        [JsonPropertyName("players")] public ServerPlayers? Players { get; set; }
        [JsonPropertyName("motd")] public ServerMotd? Motd { get; set; }
    }

    private class ServerPlayers
    {
        [JsonPropertyName("online")] public int Online { get; set; }
        [JsonPropertyName("max")] public int Max { get; set; }

        public MinecraftServerPlayers Convert() => new()
        {
            Online = Online,
            Max = Max
        };
    }

    private class ServerMotd
    {
        [JsonPropertyName("raw")] public string? Raw { get; set; }

        [JsonPropertyName("clean")] public string? Clean { get; set; }

        [JsonPropertyName("html")] public string? Html { get; set; }
    }
}
