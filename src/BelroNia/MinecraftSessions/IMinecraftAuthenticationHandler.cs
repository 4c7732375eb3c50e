/*
 * One sign-in method that yields a game session interactively or silently and can sign out;
 * MinecraftSessionService picks one by the user setting.
 */
using CmlLib.Core.Auth;

namespace BelroNia.MinecraftSessions
{
    public interface IMinecraftAuthenticationHandler
    {
        Task<MSession> AuthenticateInteractively(CancellationToken cancellationToken);
        Task<MSession> AuthenticateSilently(CancellationToken cancellationToken);
        Task Signout(CancellationToken cancellationToken);
    }
}
