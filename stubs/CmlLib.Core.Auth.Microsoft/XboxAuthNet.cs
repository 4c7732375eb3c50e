// Stand-in for the sign-in service (XboxAuthNet.*): the steps run in the order added, with no network.
// An interactive step signs the account in, a silent step needs an account that an interactive step
// of this process left signed in, a sign-out step signs it out; Xbox steps pass through.
using CmlLib.Core.Auth;

namespace XboxAuthNet.Game
{
    public class AuthenticateContext(CancellationToken cancellationToken)
    {
        internal static bool SignedIn { get; set; }

        public CancellationToken CancellationToken { get; } = cancellationToken;
        public MSession? Session { get; set; }
    }

    public interface IAuthenticator
    {
        ValueTask Authenticate(AuthenticateContext context);
    }

    public interface IAuthenticationValidator
    {
        ValueTask<bool> Validate(AuthenticateContext context);
    }

    public class DelegateAuthenticator(Action<AuthenticateContext> step) : IAuthenticator, IAuthenticationValidator
    {
        public ValueTask Authenticate(AuthenticateContext context)
        {
            context.CancellationToken.ThrowIfCancellationRequested();
            step(context);
            return ValueTask.CompletedTask;
        }

        public ValueTask<bool> Validate(AuthenticateContext context) => ValueTask.FromResult(true);
    }

    public class NestedAuthenticator : IAuthenticator
    {
        private readonly List<(IAuthenticationValidator? Validator, IAuthenticator Authenticator)> _steps = new();
        private readonly CancellationToken _cancellationToken;

        public NestedAuthenticator(CancellationToken cancellationToken = default)
        {
            _cancellationToken = cancellationToken;
        }

        public void AddAuthenticator(IAuthenticationValidator validator, IAuthenticator authenticator) =>
            _steps.Add((validator, authenticator));

        public void AddAuthenticatorWithoutValidator(IAuthenticator authenticator) =>
            _steps.Add((null, authenticator));

        // the fallback's steps are tried in order until one succeeds
        public void AddFallbackAuthenticator(IAuthenticationValidator validator, Action<NestedAuthenticator> builder)
        {
            var fallback = new NestedAuthenticator(_cancellationToken) { IsFallback = true };
            builder(fallback);
            AddAuthenticator(validator, fallback);
        }

        private bool IsFallback { get; init; }

        public async ValueTask Authenticate(AuthenticateContext context)
        {
            Exception? lastError = null;
            foreach (var (validator, authenticator) in _steps)
            {
                if (validator != null && await validator.Validate(context))
                    continue;
                if (!IsFallback)
                {
                    await authenticator.Authenticate(context);
                    continue;
                }
                try
                {
                    await authenticator.Authenticate(context);
                    return;
                }
                catch (Exception ex)
                {
                    lastError = ex;
                }
            }
            if (lastError != null)
                throw lastError;
        }

        public async Task<AuthenticateContext> ExecuteAsync()
        {
            var context = new AuthenticateContext(_cancellationToken);
            await Authenticate(context);
            return context;
        }
    }

    public static class NestedAuthenticatorExtensions
    {
        public static void AddXboxAuthSignout(this NestedAuthenticator @this) =>
            @this.AddAuthenticatorWithoutValidator(new DelegateAuthenticator(_ => AuthenticateContext.SignedIn = false));
    }
}

namespace XboxAuthNet.Game.Authenticators
{
    public class StaticValidator(bool isValid) : IAuthenticationValidator
    {
        public static readonly StaticValidator Invalid = new(false);

        public ValueTask<bool> Validate(AuthenticateContext context) => ValueTask.FromResult(isValid);
    }
}

namespace XboxAuthNet.Game.XboxAuth
{
    // Xbox steps pass through
    public class XboxAuthBuilder
    {
        public XboxAuthBuilder WithXuiClaimsAuth(bool value) => this;
        public XboxAuthBuilder WithRelyingParty(string relyingParty) => this;
        public IAuthenticator Full() => new DelegateAuthenticator(_ => { });
        public IAuthenticator Basic() => new DelegateAuthenticator(_ => { });
        public IAuthenticator Sisu(string clientId) => new DelegateAuthenticator(_ => { });
        /// <summary>
        /// Validator() always reports valid in this stub, so any step it guards is skipped; the
        /// library's Xbox validator instead checks whether the stored Xbox tokens can still be
        /// used.
        /// </summary>
        public IAuthenticationValidator Validator() => new DelegateAuthenticator(_ => { });
    }
}

namespace XboxAuthNet.Game.Msal
{
    using Microsoft.Identity.Client;
    using XboxAuthNet.OAuth;

    public static class MsalClientHelper
    {
        public static readonly string[] XboxScopes = ["XboxLive.signin", "offline_access"];

        /// <summary>
        /// Despite the method name, this stub builds the MSAL client with no token cache attached,
        /// so MSAL holds tokens only in memory for this process; the library's helper attaches a
        /// persistent cache.
        /// </summary>
        public static Task<IPublicClientApplication> BuildApplicationWithCache(string clientId) =>
            Task.FromResult(PublicClientApplicationBuilder.Create(clientId)
                .WithRedirectUri("http://localhost")
                .Build());
    }

    public class MsalOAuthBuilder
    {
        /// <summary>
        /// FromResult ignores the MSAL result it is given and only marks the account signed in,
        /// whereas the library keeps that result's tokens for the session.
        /// </summary>
        public IAuthenticator FromResult(AuthenticationResult result) => OAuthSteps.SignIn();
        public IAuthenticator Silent() => OAuthSteps.Silent();
        public IAuthenticator ClearSession() => OAuthSteps.SignOut();
    }

    public static class MsalExtensions
    {
        public static void AddMsalOAuth(this NestedAuthenticator @this, IPublicClientApplication client,
            Func<MsalOAuthBuilder, IAuthenticator> builder) =>
            @this.AddAuthenticatorWithoutValidator(builder(new MsalOAuthBuilder()));
    }
}

namespace XboxAuthNet.OAuth
{
    using XboxAuthNet.Game;

    public static class OAuthSteps
    {
        public static IAuthenticator SignIn() => new DelegateAuthenticator(_ => AuthenticateContext.SignedIn = true);
        public static IAuthenticator SignOut() => new DelegateAuthenticator(_ => AuthenticateContext.SignedIn = false);

        public static IAuthenticator Silent() => new DelegateAuthenticator(_ =>
        {
            if (!AuthenticateContext.SignedIn)
                throw new MicrosoftOAuthException("interaction_required", "No account is signed in", []);
        });
    }

    public class MicrosoftOAuthException(string error, string errorDescription, int[]? errorCodes)
        : Exception(errorDescription)
    {
        public string Error { get; } = error;
        public string ErrorDescription { get; } = errorDescription;
        public int[]? ErrorCodes { get; } = errorCodes;
    }
}

namespace XboxAuthNet.OAuth.CodeFlow
{
    public class AuthCodeException(string message) : Exception(message);
}

namespace XboxAuthNet.XboxLive
{
    public class XboxAuthException(string? error, string? errorMessage, string? redirect, int statusCode)
        : Exception(errorMessage)
    {
        public string? Error { get; } = error;
        public string? ErrorMessage { get; } = errorMessage;
        public string? Redirect { get; } = redirect;
        public int StatusCode { get; } = statusCode;
    }
}
