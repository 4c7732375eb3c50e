// Replacement for the unserved CmlLib.Core package: the signed-in player that starts the game.
namespace CmlLib.Core.Auth;

public class MSession
{
    public MSession(string username, string uuid, string accessToken)
    {
        Username = username;
        UUID = uuid;
        AccessToken = accessToken;
    }

    public string Username { get; }
    public string UUID { get; }
    public string AccessToken { get; }
}
