/*
 * Registers the game patching components with the dependency injection container. AddGamePatchers
 * calls one helper per patcher, and each helper adds that patcher as an IGamePatcher along with
 * the config collections and services it depends on. The last step adds GamePatcherService, which
 * receives every registered IGamePatcher. Shared dependencies use TryAdd, so they are registered
 * once even when several helpers ask for them.
 */
using BelroNia.Configs;
using BelroNia.FishSyncServer;
using BelroNia.Services;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;

namespace BelroNia.Game.Patch;

public static class Extensions
{
    /// <summary>
    /// Each helper here is called once, so each IGamePatcher implementation appears once. The
    /// container resolves IEnumerable&lt;IGamePatcher&gt; in this registration order, and that
    /// order decides which patcher GamePatcherService.GetGamePatcher finds first when two share a
    /// name.
    /// </summary>
    public static void AddGamePatchers(this IServiceCollection @this)
    {
        @this.AddCmlLibMinecraftPatcher();
        @this.AddFishSyncPatcher();
        @this.AddMinecraftLoggerPatcher();
        @this.AddMinecraftOptionPatcher();
        @this.AddMinecraftResourcePackOptionPatcher();
        @this.AddMinecraftServersDatPatcher();
        @this.AddZipPatcher();
        @this.AddEmbeddedResourcePatcher();
        @this.AddGamePatcher();
    }

    public static void AddGamePatcher(this IServiceCollection @this)
    {
        @this.TryAddTransient<GamePatcherService>();
    }

    public static void AddCmlLibMinecraftPatcher(this IServiceCollection @this)
    {
        @this.AddConfigCollection<MinecraftLoggerConfig>();
        @this.AddCmlLibLauncherFactory();
        // Unlike the TryAdd calls, plain AddTransient appends another IGamePatcher registration on
        // every call, so calling a helper twice puts a duplicate patcher in the enumeration.
        @this.AddTransient<IGamePatcher, CmlLibMinecraftPatcher>();
    }

    public static void AddFishSyncPatcher(this IServiceCollection @this)
    {
        @this.TryAddTransient<PatchVersionService>();
        @this.AddFishServer();
        @this.AddTransient<IGamePatcher, FishSyncPatcher>();
    }

    public static void AddMinecraftLoggerPatcher(this IServiceCollection @this)
    {
        @this.AddConfigCollection<MinecraftLoggerConfig>();
        @this.TryAddSingleton<CmlLibLauncherFactory>();
        @this.AddTransient<IGamePatcher, MinecraftLoggerPatcher>();
    }

    public static void AddMinecraftOptionPatcher(this IServiceCollection @this)
    {
        @this.AddConfigCollection<MinecraftOptionConfig>();
        @this.AddTransient<IGamePatcher, MinecraftOptionPatcher>();
    }

    public static void AddMinecraftResourcePackOptionPatcher(this IServiceCollection @this)
    {
        @this.AddTransient<IGamePatcher, MinecraftResourcePackOptionPatcher>();
    }

    public static void AddMinecraftServersDatPatcher(this IServiceCollection @this)
    {
        @this.AddTransient<IGamePatcher, MinecraftServersDatPatcher>();
    }

    public static void AddZipPatcher(this IServiceCollection @this)
    {
        @this.AddConfigCollection<ZipPatchConfig>();
        @this.TryAddTransient<PatchVersionService>();
        @this.AddTransient<IGamePatcher, ZipPatcher>();
    }

    public static void AddEmbeddedResourcePatcher(this IServiceCollection @this)
    {
        @this.AddConfigCollection<EmbeddedResourceConfig>();
        @this.AddTransient<IGamePatcher, EmbeddedResourcePatcher>();
    }
}
