/*
 * Keeps the current game session in memory and passes sign-in and sign-out to the authentication
 * handler chosen by the user setting. Callers check IsAuthenticated before GetSession, which
 * throws when no session is held.
 */
using BelroNia.MinecraftSessions;
using BelroNia.UserSettings;
using CmlLib.Core.Auth;

namespace BelroNia.Sessions;

public class MinecraftSessionService
{
    private readonly IEnumerable<IMinecraftAuthenticationHandler> _handlers;
    private readonly IUserSettingService _userSettingService;
    private MSession? _session;

    public MinecraftSessionService(IEnumerable<IMinecraftAuthenticationHandler> handlers,
        IUserSettingService userSettingService)
    {
        _handlers = handlers;
        _userSettingService = userSettingService;
    }

    public bool IsAuthenticated => _session != null;

    // there is no offline session
    public MSession GetSession()
    {
        return _session ?? throw new InvalidOperationException("Not authenticated");
    }

    public async Task AuthenticateSilently(CancellationToken cancellationToken = default)
    {
        // Assigned only after the handler returns, so a failed attempt keeps any previous session.
        _session = await getHandler().AuthenticateSilently(cancellationToken);
    }

    public async Task AuthenticateInteractively(CancellationToken cancellationToken = default)
    {
        _session = await getHandler().AuthenticateInteractively(cancellationToken);
    }

    public async Task Signout(CancellationToken cancellationToken = default)
    {
        await getHandler().Signout(cancellationToken);
        // Cleared only after the handler's sign-out succeeds; if it throws, the session stays
        // held.
        _session = null;
    }

    private IMinecraftAuthenticationHandler getHandler()
    {
        var name = _userSettingService.Value.AuthenticationHandler;
        // The setting is read on every call, so a changed choice applies next time. With no match
        // the first handler is used, and First throws if none are registered.
        return _handlers.FirstOrDefault(handler => handler.GetHandlerName() == name) ?? _handlers.First();
    }
}
