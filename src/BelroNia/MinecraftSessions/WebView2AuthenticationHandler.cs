/*
 * Signs into Minecraft Java Edition through the library's own Microsoft OAuth step instead of
 * MSAL, so no MsalClientFactory is needed. Interactive login forces an OAuth prompt for a new
 * account, silent login refreshes the default account, and sign-out goes through the browser. Each
 * operation builds a fresh login handler and runs its queued steps in order.
 */
using CmlLib.Core.Auth;
using CmlLib.Core.Auth.Microsoft;
using CmlLib.Core.Auth.Microsoft.Authenticators;
using Microsoft.Extensions.Logging;
using System;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using XboxAuthNet.Game;
using XboxAuthNet.Game.Authenticators;

namespace BelroNia.MinecraftSessions
{
    [AuthenticationHandler("WebView2")]
    public class WebView2AuthenticationHandler : IMinecraftAuthenticationHandler
    {
        private readonly ILogger<WebView2AuthenticationHandler> _logger;
        private readonly IHttpClientFactory _httpClientFactory;

        public WebView2AuthenticationHandler(IHttpClientFactory httpClientFactory, ILogger<WebView2AuthenticationHandler> logger)
        {
            _httpClientFactory = httpClientFactory;
            _logger = logger;
        }

        public async Task<MSession> AuthenticateInteractively(CancellationToken cancellationToken)
        {
            var authenticator = createLoginHandler().CreateAuthenticatorWithNewAccount(cancellationToken);
            // Forced, so the interactive OAuth step runs even when tokens are stored.
            authenticator.AddForceMicrosoftOAuthForJE(oauth => oauth.Interactive());
            // Three Xbox variants in order: Sisu with the default Microsoft OAuth client id, then
            // Full, then Basic; the MSAL handlers have no Sisu step.
            authenticator.AddFallbackAuthenticator(StaticValidator.Invalid, fallback =>
            {
                fallback.AddForceXboxAuthForJE(xbox => xbox
                    .WithXuiClaimsAuth(false)
                    .Sisu(JELoginHandler.DefaultMicrosoftOAuthClientInfo.ClientId));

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
            var authenticator = createLoginHandler().CreateAuthenticatorWithDefaultAccount(cancellationToken);
            // Not forced, so stored Microsoft tokens can be used in the silent path.
            authenticator.AddMicrosoftOAuthForJE(oauth => oauth.Silent());

            // The Invalid validator makes the Xbox group run on every silent login, unlike the
            // MSAL handlers, which gate it on the stored Xbox tokens.
            authenticator.AddFallbackAuthenticator(StaticValidator.Invalid, fallback =>
            {
                fallback.AddXboxAuthForJE(xbox => xbox
                    .WithXuiClaimsAuth(false)
                    .Sisu(JELoginHandler.DefaultMicrosoftOAuthClientInfo.ClientId));

                fallback.AddXboxAuthForJE(xbox => xbox
                    .WithXuiClaimsAuth(false)
                    .Full());

                fallback.AddXboxAuthForJE(xbox => xbox
                    .WithXuiClaimsAuth(false)
                    .Basic());
            });

            // The Java Edition steps are added one by one: the token step is gated by its
            // validator, while the profile step uses StaticValidator.Invalid, so the profile is
            // fetched on every silent login.
            var jeBuilder = new JEAuthenticatorBuilder();
            authenticator.AddAuthenticator(jeBuilder.TokenValidator(), jeBuilder.TokenAuthenticator());
            authenticator.AddAuthenticator(StaticValidator.Invalid, jeBuilder.ProfileAuthenticator());

            return await authenticator.ExecuteForLauncherAsync();
        }

        public async Task Signout(CancellationToken cancellationToken)
        {
            var authenticator = createLoginHandler().CreateAuthenticatorWithDefaultAccount(cancellationToken);
            // Microsoft sign-out goes through the browser, followed by Xbox and Java Edition
            // sign-out.
            authenticator.AddForceMicrosoftOAuthForJE(oauth => oauth.SignoutWithBrowser());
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
    }
}
