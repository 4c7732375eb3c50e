/*
 * Registers the session service and any of three Minecraft authentication handlers in a
 * dependency-injection container, and derives a display name for a handler instance. Each handler
 * is added as a transient IMinecraftAuthenticationHandler, so calling several of the Add...Handler
 * methods registers several handlers side by side. The two MSAL variants also add the
 * MsalClientFactory singleton that their handlers take in their constructors.
 */
using BelroNia.Sessions;
using Microsoft.Extensions.DependencyInjection;
using System.Reflection;

namespace BelroNia.MinecraftSessions
{
    public static class Extensions
    {
        public static void AddMinecraftSession(this IServiceCollection @this)
        {
            @this.AddSingleton<MinecraftSessionService>();
        }

        public static void AddWebView2AuthenticationHandler(this IServiceCollection @this)
        {
            @this.AddTransient<IMinecraftAuthenticationHandler, WebView2AuthenticationHandler>();
        }

        public static void AddMsalCodeFlowAuthenticationHandler(this IServiceCollection @this)
        {
            @this.AddSingleton<MsalClientFactory>();
            @this.AddTransient<IMinecraftAuthenticationHandler, MsalCodeFlowAuthenticationHandler>();
        }

        /// <summary>
        /// T is resolved by the container, so its own constructor dependencies must also be
        /// registered.
        /// </summary>
        public static void AddMsalDeviceCodeAuthenticationHandler<T>(this IServiceCollection @this)
            where T : class, IDeviceCodeHandlerFactory
        {
            @this.AddSingleton<MsalClientFactory>();
            @this.AddTransient<IDeviceCodeHandlerFactory, T>();
            @this.AddTransient<IMinecraftAuthenticationHandler, MsalDeviceCodeAuthenticationHandler>();
        }
        public static void AddMsalDeviceCodeAuthenticationHandler(this IServiceCollection @this, IDeviceCodeHandlerFactory deviceCodeHandlerFactory)
        {
            @this.AddSingleton<MsalClientFactory>();
            // The lambda returns the same caller-supplied instance on every resolution, so the
            // transient lifetime never produces separate instances here.
            @this.AddTransient(_ => deviceCodeHandlerFactory);
            @this.AddTransient<IMinecraftAuthenticationHandler, MsalDeviceCodeAuthenticationHandler>();
        }

        /// <summary>
        /// Prefers a non-empty Name from AuthenticationHandlerAttribute and falls back to the class
        /// name; for example MsalCodeFlowAuthenticationHandler yields "MsalCodeFlow", while a class
        /// without the attribute yields its own type name.
        /// </summary>
        public static string? GetHandlerName(this IMinecraftAuthenticationHandler @this)
        {
            var type = @this.GetType();
            var customName = type.GetCustomAttribute<AuthenticationHandlerAttribute>()?.Name;
            if (!string.IsNullOrEmpty(customName))
            {
                return customName;
            }
            return type.Name;
        }
    }
}
