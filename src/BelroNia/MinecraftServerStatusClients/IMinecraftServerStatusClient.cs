/*
 * Asynchronously fetches a game server's status by its address string.
 */
namespace BelroNia.MinecraftServerStatusClients;

public interface IMinecraftServerStatusClient
{
    Task<MinecraftServerStatus> GetServerStatus(string address);
}
