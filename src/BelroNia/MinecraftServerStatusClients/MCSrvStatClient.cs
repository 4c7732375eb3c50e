/*
 * Queries a public server status API for a Java server address and converts its JSON reply to
 * MinecraftServerStatus. Property names bind case-insensitively, so the private classes need no
 * name attributes. The MOTD arrives as an array of lines.
 */
using System.Text.Json;
using System.Text.Json.Serialization;

namespace BelroNia.MinecraftServerStatusClients;

public class MCSrvStatClient : IMinecraftServerStatusClient
{
    private readonly IHttpClientFactory _httpClientFactory;

    public MCSrvStatClient(IHttpClientFactory httpClientFactory)
    {
        _httpClientFactory = httpClientFactory;
    }

    public async Task<MinecraftServerStatus> GetServerStatus(string address)
    {
        using var res = await _httpClientFactory.CreatePollyClient().GetAsync("https://api.mcsrvstat.us/3/" + address);
        // Non-success codes throw HttpRequestException.
        res.EnsureSuccessStatusCode();

        using var stream = await res.Content.ReadAsStreamAsync();
        // Deserialize reads the stream synchronously, and a JSON null falls back to an empty
        // status reported as offline.
        var status = JsonSerializer.Deserialize<ServerStatus>(stream, new JsonSerializerOptions
        {
            PropertyNameCaseInsensitive = true,
        }) ?? new ServerStatus();

        // MOTD lines are joined by single spaces, so ["Hello", "World"] gives "Hello World"; a
        // missing MOTD gives an empty string rather than null.
        return new MinecraftServerStatus
        {
            Online = status.Online,
            Motd = string.Join(' ', status.Motd?.Clean ?? Array.Empty<string>()),
            Players = status.Players?.Convert()
        };
    }

    /// <summary>
    /// Mirrors the reply's top-level fields; only Online, Motd and Players are copied into the
    /// result.
    /// </summary>
    private class ServerStatus
    {
        public bool Online { get; set; }
        public string? Ip { get; set; }
        public int Port { get; set; }
        public object? Debug { get; set; }
        public RichText? Motd { get; set; }
        public Players? Players { get; set; }
        public string? Version { get; set; }
        public int Protocol { get; set; }
        public string? Hostname { get; set; }
        public string? Icon { get; set; }
        public string? Software { get; set; }
        public string? Map { get; set; }
        public RichText? Info { get; set; }
    }

    private class Players
    {
        public int Online { get; set; }
        public int Max { get; set; }

        public MinecraftServerPlayers Convert() => new()
        {
            Max = Max,
            Online = Online
        };
    }

    private class RichText
    {
        /// <summary>
        /// Defaults to empty, so a missing field leaves an empty sequence rather than null.
        /// </summary>
        public IEnumerable<string> Raw { get; set; } = Array.Empty<string>();
        public IEnumerable<string> Clean { get; set; } = Array.Empty<string>();
        public IEnumerable<string> Html { get; set; } = Array.Empty<string>();
    }
}
