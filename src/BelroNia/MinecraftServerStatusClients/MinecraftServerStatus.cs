/*
 * The shared result shape for the status clients: an online flag, MOTD text and optional player
 * counts, with Usernames defaulting to an empty array.
 */
namespace BelroNia.MinecraftServerStatusClients;

public class MinecraftServerStatus
{
    public bool Online { get; set; }
    public string? Motd { get; set; }

    public MinecraftServerPlayers? Players { get; set; }
}

public class MinecraftServerPlayers
{
    public int Max { get; set; }
    public int Online { get; set; }

    public IReadOnlyCollection<string> Usernames { get; set; } = Array.Empty<string>();
}
