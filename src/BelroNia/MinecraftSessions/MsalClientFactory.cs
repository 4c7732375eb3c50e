/*
 * Builds one MSAL public client application with a token cache on first use and returns that same
 * instance on every later call.
 */
using Microsoft.Identity.Client;
using System;
using System.Threading.Tasks;
using XboxAuthNet.Game.Msal;

namespace BelroNia.MinecraftSessions
{
    public class MsalClientFactory
    {
        IPublicClientApplication? publicClient;
        public async ValueTask<IPublicClientApplication> GetPublicClient()
        {
            return publicClient ??= await MsalClientHelper.BuildApplicationWithCache("<azure-app-client-id>");
        }
    }
}
