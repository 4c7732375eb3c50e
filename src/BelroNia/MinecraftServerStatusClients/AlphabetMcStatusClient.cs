/*
 * Fetches a Java server's status from a web status API, with the address appended to the request
 * path, and maps the JSON reply onto MinecraftServerStatus. The reply is read through the private
 * classes below, whose JsonPropertyName attributes bind the lowercase field names. Only the result
 * flag, the clean MOTD and the player counts are copied out.
 */
using System.Text.Json;
using System.Text.Json.Serialization;

namespace BelroNia.MinecraftServerStatusClients;

public class AlphabetMcStatusClient : IMinecraftServerStatusClient
{
    private readonly IHttpClientFactory _httpClientFactory;

    public AlphabetMcStatusClient(IHttpClientFactory httpClientFactory)
    {
        _httpClientFactory = httpClientFactory;
    }

    public async Task<MinecraftServerStatus> GetServerStatus(string address)
    {
        using var res = await _httpClientFactory.CreatePollyClient()
            .GetAsync("https://mcstatus.evnonia.kr/java/" + address);
        // A non-success status code throws HttpRequestException here.
        res.EnsureSuccessStatusCode();
        await using var resStream = res.Content.ReadAsStream();
        // A JSON null gives an empty response, so the status comes back offline with no MOTD and
        // no players.
        var serverResponse = await JsonSerializer.DeserializeAsync<ServerResponse>(resStream)
                             ?? new ServerResponse();

        // Motd and Players are null when the reply lacks a status object or the nested motd or
        // players object.
        return new MinecraftServerStatus
        {
            Online = serverResponse.Result,
            Motd = serverResponse.Status?.Motd?.Clean,
            Players = serverResponse.Status?.Players?.Convert()
        };
    }

    private class ServerResponse
    {
        [JsonPropertyName("result")] public bool Result { get; set; }
        [JsonPropertyName("status")] public ServerStatus? Status { get; set; }
    }

    private class ServerStatus
    {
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
