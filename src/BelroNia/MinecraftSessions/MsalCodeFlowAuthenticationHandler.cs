/*
 * Signs a user into Minecraft Java Edition through MSAL's interactive flow in the system browser,
 * refreshes a stored session silently, and signs out. Each operation builds a fresh login handler,
 * queues steps in order (Microsoft token, Xbox tokens, Java Edition token) and runs the chain. The
 * MSAL client comes from the shared MsalClientFactory, so all three operations work against the
 * same token cache.
 */
using CmlLib.Core.Auth;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Microsoft.Identity.Client;
using System;
using System.Threading;
using System.Threading.Tasks;
using XboxAuthNet.Game;
using System.Net.Http;
using CmlLib.Core.Auth.Microsoft;
using CmlLib.Core.Auth.Microsoft.Authenticators;
using XboxAuthNet.Game.Msal;
using XboxAuthNet.Game.Authenticators;
using XboxAuthNet.Game.XboxAuth;
using CmlLib.Core.Auth.Microsoft.Builders;

namespace BelroNia.MinecraftSessions
{
    [AuthenticationHandler("MsalCodeFlow")]
    public class MsalCodeFlowAuthenticationHandler : IMinecraftAuthenticationHandler
    {
        private readonly IHttpClientFactory _httpClientFactory;
        private readonly MsalClientFactory _clientFactory;
        private readonly ILogger<MsalCodeFlowAuthenticationHandler> _logger;

        public MsalCodeFlowAuthenticationHandler(IHttpClientFactory httpClientFactory, MsalClientFactory clientFactory, ILogger<MsalCodeFlowAuthenticationHandler> logger)
        {
            _httpClientFactory = httpClientFactory;
            _clientFactory = clientFactory;
            _logger = logger;
        }

        public async Task<MSession> AuthenticateInteractively(CancellationToken cancellationToken)
        {
            var loginHandler = createLoginHandler();
            // A new account is used here, so interactive login does not work from the default
            // account's stored session.
            var authenticator = loginHandler.CreateAuthenticatorWithNewAccount(cancellationToken);
            var client = await _clientFactory.GetPublicClient();

            // Uses the system browser rather than an embedded view; the two HTML pages are what
            // the browser shows once sign-in succeeds or fails.
            AuthenticationResult result = await client
                .AcquireTokenInteractive(MsalClientHelper.XboxScopes)
                .WithUseEmbeddedWebView(false)
                .WithEmbeddedWebViewOptions(new())
                .WithSystemWebViewOptions(new()
                {
                    HtmlMessageSuccess = html("런처 로그인 성공! 런처로 돌아가세요."),
                    HtmlMessageError = html("런처 로그인 실패! 다시 시도해 보세요.")
                })
                .ExecuteAsync(cancellationToken);

            // FromResult hands the token already obtained above to the chain, so the MSAL step
            // does not prompt a second time.
            authenticator.AddMsalOAuth(client, msal => msal.FromResult(result));
            // StaticValidator.Invalid makes this group run every time; Full is listed before
            // Basic, so Full is attempted first with Basic as its fallback.
            authenticator.AddFallbackAuthenticator(StaticValidator.Invalid, fallback =>
            {
                fallback.AddForceXboxAuthForJE(xbox => xbox
                    .WithXuiClaimsAuth(false)
                    .Full());

                fallback.AddForceXboxAuthForJE(xbox => xbox
                    .WithXuiClaimsAuth(false)
                    .Basic());
            });
            authenticator.AddForceJEAuthenticator();
            return await authenticator.ExecuteForLauncherAsync();
        }

        public async Task<MSession> AuthenticateSilently(CancellationToken cancellationToken)
        {
            var client = await _clientFactory.GetPublicClient();
            // Works from the default account rather than a new one, so it relies on tokens stored
            // by an earlier login.
            var authenticator = createLoginHandler().CreateAuthenticatorWithDefaultAccount(cancellationToken);

            var xbox = new XboxAuthBuilder()
                .WithXuiClaimsAuth(false)
                .WithRelyingParty(JELoginHandler.RelyingParty);

            authenticator.AddMsalOAuth(client, msal => msal.Silent());
            // Unlike the interactive path, this group is gated by xbox.Validator() on the stored
            // Xbox tokens; the inner steps are added without their own validators because the
            // group already checks.
            authenticator.AddFallbackAuthenticator(xbox.Validator(), fallback =>
            {
                fallback.AddAuthenticatorWithoutValidator(xbox.Full());
                fallback.AddAuthenticatorWithoutValidator(xbox.Basic());
            });
            // Unlike AddForceJEAuthenticator in the interactive path, this Java Edition step is
            // not forced.
            authenticator.AddJEAuthenticator();

            return await authenticator.ExecuteForLauncherAsync();
        }

        public async Task Signout(CancellationToken cancellationToken)
        {
            var client = await _clientFactory.GetPublicClient();
            var authenticator = createLoginHandler().CreateAuthenticatorWithDefaultAccount(cancellationToken);

            // Clears the MSAL session first, then signs the default account out of Xbox and Java
            // Edition.
            authenticator.AddMsalOAuth(client, msal => msal.ClearSession());
            authenticator.AddXboxAuthSignout();
            authenticator.AddJESignout();
            await authenticator.ExecuteAsync();
        }

        JELoginHandler createLoginHandler()
        {
            return new JELoginHandlerBuilder()
                .WithHttpClient(_httpClientFactory.CreatePollyClient())
                .WithLogger(_logger)
                .Build();
        }

        /// <summary>
        /// The charset meta tag lets the browser render the non-ASCII message text; msg is inserted
        /// as-is into a centered h1.
        /// </summary>
        static string html(string msg)
        {
            return "<head><meta charset='utf8'></head>" +
                  "<body><h1 style=\"text-align:center\">" + msg + "</h1></body>";
        }
    }
}
