/*
 * Registration helpers for launcher services. Each uses TryAdd, so the first registration of a
 * service type wins and later calls are ignored.
 */
using BelroNia.Configs;
using BelroNia.UI;
using BelroNia.Updater;
using BelroNia.UserSettings;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;

namespace BelroNia.Services;

public static class Extensions
{
    public static void AddLauncherPathConfig(this IServiceCollection @this)
    {
        @this.TryAddSingleton<ILauncherPath, LauncherPath>();
    }

    public static void AddEmbeddedResource<T>(this IServiceCollection @this)
    {
        // The service is created at registration time for T's assembly; a later call with another
        // T is ignored.
        @this.TryAddSingleton(new EmbeddedResourceService(typeof(T).Assembly));
    }

    public static void AddCmlLibLauncherFactory(this IServiceCollection @this)
    {
        // Also registers the logger config collection that the factory's constructor needs.
        @this.AddConfigCollection<MinecraftLoggerConfig>();
        @this.TryAddSingleton<CmlLibLauncherFactory>();
    }

    public static void AddNaverCafe(this IServiceCollection @this)
    {
        // Transient, so every resolve gets a new instance.
        @this.TryAddTransient<NaverCafeService>();
    }

    public static void AddWindowManager<T>(this IServiceCollection @this)
        where T : class, IWindowManager
    {
        // The caller chooses the window manager type, which is held as a single shared instance.
        @this.TryAddSingleton<IWindowManager, T>();
    }

    public static void AddJsonSettingService<T>(this IServiceCollection @this)
        where T : UserSetting, new()
    {
        // The caller chooses the concrete setting type, which is exposed as IUserSettingService.
        @this.TryAddSingleton<IUserSettingService, JsonUserSettingService<T>>();
    }

    public static void AddAlphabetUpdater(this IServiceCollection @this)
    {
        @this.TryAddSingleton<ILauncherUpdater, AlphabetUpdater>();
    }
}
