/*
 * Offers the same three operations as the code-flow handler, but interactive login uses MSAL's
 * device-code flow. A handler from IDeviceCodeHandlerFactory receives the code to present while
 * MSAL waits for the user to finish signing in elsewhere. The resulting token then feeds the same
 * Microsoft, Xbox and Java Edition chain, and silent login and sign-out share the cached MSAL
 * client from MsalClientFactory.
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
using CmlLib.Core.Auth.Microsoft.Builders;
using XboxAuthNet.Game.Msal;
using XboxAuthNet.Game.Authenticators;
using XboxAuthNet.Game.XboxAuth;

namespace BelroNia.MinecraftSessions
{
    [AuthenticationHandler("MsalDeviceCode")]
    public class MsalDeviceCodeAuthenticationHandler : IMinecraftAuthenticationHandler
    {
        private readonly IDeviceCodeHandlerFactory _deviceCode;
        private readonly IHttpClientFactory _httpClientFactory;
        private readonly MsalClientFactory _clientFactory;
        private readonly ILogger<MsalDeviceCodeAuthenticationHandler> _logger;

        public MsalDeviceCodeAuthenticationHandler(IDeviceCodeHandlerFactory deviceCode,
            IHttpClientFactory httpClientFactory,
            MsalClientFactory clientFactory,
            ILogger<MsalDeviceCodeAuthenticationHandler> logger)
        {
            _deviceCode = deviceCode;
            _httpClientFactory = httpClientFactory;
            _clientFactory = clientFactory;
            _logger = logger;
        }

        public async Task<MSession> AuthenticateInteractively(CancellationToken cancellationToken)
        {
            var loginHandler = createLoginHandler();
            var authenticator = loginHandler.CreateAuthenticatorWithNewAccount(cancellationToken);
            var client = await _clientFactory.GetPublicClient();
            // A fresh handler is created per login attempt; the try/catch below ensures Done is
            // called on it whether the wait succeeds or throws.
            var handler = await _deviceCode.CreateDeviceCodeHandler();

            AuthenticationResult msalResult;
            try
            {
                // The linked source is passed to the handler, so the handler as well as the
                // caller's token can cancel the MSAL wait.
                var cts = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken);
                msalResult = await client
                    .AcquireTokenWithDeviceCode(MsalClientHelper.XboxScopes, result =>
                    {
                        handler.Handle(result, cts);
                        return Task.CompletedTask;
                    })
                    .ExecuteAsync(cts.Token);
            }
            catch
            {
                // Done runs before rethrowing, so a cancelled or failed wait still closes out the
                // handler, and the bare throw keeps the original exception.
                handler.Done();
                throw;
            }
            handler.Done();

            // The acquired token is handed over directly, so the MSAL step does not start a second
            // device-code prompt.
            authenticator.AddMsalOAuth(client, msal => msal.FromResult(msalResult));
            // StaticValidator.Invalid makes this group run every time; Full is tried before Basic.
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
            // Uses the default account, so the chain works from tokens stored by an earlier login.
            var authenticator = createLoginHandler().CreateAuthenticatorWithDefaultAccount(cancellationToken);

            var xbox = new XboxAuthBuilder()
                .WithXuiClaimsAuth(false)
                .WithRelyingParty(JELoginHandler.RelyingParty);

            authenticator.AddMsalOAuth(client, msal => msal.Silent());
            // Here the Xbox group is gated by xbox.Validator(), so stored Xbox tokens that pass
            // validation are kept.
            authenticator.AddFallbackAuthenticator(xbox.Validator(), fallback =>
            {
                fallback.AddAuthenticatorWithoutValidator(xbox.Full());
                fallback.AddAuthenticatorWithoutValidator(xbox.Basic());
            });
            authenticator.AddJEAuthenticator();

            return await authenticator.ExecuteForLauncherAsync();
        }

        public async Task Signout(CancellationToken cancellationToken)
        {
            var client = await _clientFactory.GetPublicClient();
            var authenticator = createLoginHandler().CreateAuthenticatorWithDefaultAccount(cancellationToken);

            // Clears the MSAL session, then signs the default account out of Xbox and Java
            // Edition, in that order.
            authenticator.AddMsalOAuth(client, msal => msal.ClearSession());
            authenticator.AddXboxAuthSignout();
            authenticator.AddJESignout();
            await authenticator.ExecuteAsync();
        }

        private JELoginHandler createLoginHandler()
        {
            return new JELoginHandlerBuilder()
                .WithHttpClient(_httpClientFactory.CreatePollyClient())
                .WithLogger(_logger)
                .Build();
        }
    }
}
