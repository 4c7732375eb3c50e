/*
 * Registers the game launchers and the service that picks one by name. AddGameLaunchers adds only
 * the CmlLib launcher. The AuthYou registration also adds CmlLibMinecraftLauncher, so using it
 * together with AddCmlLibMinecraftLauncher registers that launcher twice, and GetLauncher returns
 * the first match.
 */
using BelroNia.Configs;
using BelroNia.Services;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;

namespace BelroNia.Game.Launcher;
public static class Extensions
{

    public static void AddGameLaunchers(this IServiceCollection @this)
    {
        @this.AddCmlLibMinecraftLauncher();
        @this.AddGameLauncher();
    }

    public static void AddGameLauncher(this IServiceCollection @this)
    {
        // Transient, and skipped if GameLauncherService is already registered.
        @this.TryAddTransient<GameLauncherService>();
    }

    public static void AddCmlLibMinecraftLauncher(this IServiceCollection @this)
    {
        // The logger config collection is added for CmlLibLauncherFactory, which is registered
        // next.
        @this.AddConfigCollection<MinecraftLoggerConfig>();
        @this.AddCmlLibLauncherFactory();
        @this.AddTransient<IGameLauncher, CmlLibMinecraftLauncher>();
    }

    public static void AddAuthYouMinecraftLauncher(this IServiceCollection @this)
    {
        @this.AddConfigCollection<MinecraftLoggerConfig>();
        @this.AddConfigCollection<AuthYouConfig>();
        @this.AddCmlLibLauncherFactory();
        @this.AddTransient<IGameLauncher, CmlLibMinecraftLauncher>();
        @this.AddTransient<IGameLauncher, AuthYouMinecraftLauncher>();
    }
}
