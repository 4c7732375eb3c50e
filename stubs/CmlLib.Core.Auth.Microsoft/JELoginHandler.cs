// Stand-in for the sign-in service (CmlLib.Core.Auth.Microsoft): no network, no offline session.
// Owning Minecraft is a purchase check: the Java Edition step refuses with NOT_FOUND unless a test's
// own call has set GameOwnerProfile; nothing in the product sets it.
using CmlLib.Core.Auth.Microsoft.Authenticators;
using CmlLib.Core.Auth.Microsoft.Builders;
using Microsoft.Extensions.Logging;
using XboxAuthNet.Game;
using XboxAuthNet.Game.XboxAuth;
using XboxAuthNet.OAuth;

namespace CmlLib.Core.Auth.Microsoft
{
    public class JELoginHandler
    {
        public const string RelyingParty = "rp://stand-in.minecraft/";

        public static readonly (string ClientId, string Scopes) DefaultMicrosoftOAuthClientInfo =
            ("stand-in-client-id", "stand-in-scope");

        // the profile (name, uuid) that owns the game; only a test's own call sets it
        public static (string Name, string UUID)? GameOwnerProfile { get; set; }

        /// <summary>
        /// Both methods return the same fresh authenticator in this stub; in the library the
        /// default-account one reuses the saved default account, the other starts a new one.
        /// </summary>
        public NestedAuthenticator CreateAuthenticatorWithNewAccount(CancellationToken cancellationToken = default) =>
            new(cancellationToken);

        public NestedAuthenticator CreateAuthenticatorWithDefaultAccount(CancellationToken cancellationToken = default) =>
            new(cancellationToken);
    }

    public class JELoginHandlerBuilder
    {
        /// <summary>
        /// The client and logger are ignored here, unlike the library builder, which uses them.
        /// </summary>
        public JELoginHandlerBuilder WithHttpClient(HttpClient httpClient) => this;
        public JELoginHandlerBuilder WithLogger(ILogger logger) => this;
        public JELoginHandler Build() => new();
    }

    public class JEAuthException(string? error, string? errorMessage, string? errorType = null)
        : Exception(errorMessage ?? error)
    {
        public string? Error { get; } = error;
        public string? ErrorMessage { get; } = errorMessage;
        public string? ErrorType { get; } = errorType;
    }

    public static class JEAuthenticatorExtensions
    {
        public static void AddForceMicrosoftOAuthForJE(this NestedAuthenticator @this, Func<MicrosoftOAuthBuilder, IAuthenticator> builder) =>
            @this.AddAuthenticatorWithoutValidator(builder(new MicrosoftOAuthBuilder()));

        /// <summary>
        /// The non-Force variants run their step every time in this stub; in the library they
        /// attach a validator so that a step whose saved token is still valid is skipped.
        /// </summary>
        public static void AddMicrosoftOAuthForJE(this NestedAuthenticator @this, Func<MicrosoftOAuthBuilder, IAuthenticator> builder) =>
            @this.AddAuthenticatorWithoutValidator(builder(new MicrosoftOAuthBuilder()));

        public static void AddForceXboxAuthForJE(this NestedAuthenticator @this, Func<XboxAuthBuilder, IAuthenticator> builder) =>
            @this.AddAuthenticatorWithoutValidator(builder(new XboxAuthBuilder().WithRelyingParty(JELoginHandler.RelyingParty)));

        public static void AddXboxAuthForJE(this NestedAuthenticator @this, Func<XboxAuthBuilder, IAuthenticator> builder) =>
            @this.AddAuthenticatorWithoutValidator(builder(new XboxAuthBuilder().WithRelyingParty(JELoginHandler.RelyingParty)));

        public static void AddForceJEAuthenticator(this NestedAuthenticator @this) =>
            @this.AddAuthenticatorWithoutValidator(new JEAuthenticatorBuilder().ProfileAuthenticator());

        public static void AddJEAuthenticator(this NestedAuthenticator @this) =>
            @this.AddAuthenticatorWithoutValidator(new JEAuthenticatorBuilder().ProfileAuthenticator());

        public static void AddJESignout(this NestedAuthenticator @this) =>
            @this.AddAuthenticatorWithoutValidator(OAuthSteps.SignOut());

        // the launcher session is built from the Java Edition session that the steps left; there is none after a sign-out
        public static async Task<MSession> ExecuteForLauncherAsync(this NestedAuthenticator @this) =>
            (await @this.ExecuteAsync()).Session ?? throw new InvalidOperationException("No Java Edition session to build a launcher session from");
    }
}

namespace CmlLib.Core.Auth.Microsoft.Builders
{
    public class MicrosoftOAuthBuilder
    {
        public IAuthenticator Interactive() => OAuthSteps.SignIn();
        public IAuthenticator Silent() => OAuthSteps.Silent();
        public IAuthenticator SignoutWithBrowser() => OAuthSteps.SignOut();
    }
}

namespace CmlLib.Core.Auth.Microsoft.Authenticators
{
    public class JEAuthenticatorBuilder
    {
        public IAuthenticationValidator TokenValidator() => XboxAuthNet.Game.Authenticators.StaticValidator.Invalid;

        public IAuthenticator TokenAuthenticator() => new DelegateAuthenticator(_ => { });

        // the Java Edition profile: refused unless the game is owned
        public IAuthenticator ProfileAuthenticator() => new DelegateAuthenticator(context =>
        {
            var owner = JELoginHandler.GameOwnerProfile
                        ?? throw new JEAuthException("NOT_FOUND", "The account does not own Minecraft", "NOT_FOUND");
            context.Session = new MSession(owner.Name, owner.UUID, Guid.NewGuid().ToString("N"));
        });
    }
}
