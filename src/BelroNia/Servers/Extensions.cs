/*
 * Registers each server API as a singleton along with the ApiClient and FusionCache they share.
 * Because every call uses TryAdd, calling several of these, or one twice, registers each service
 * once.
 */
using BelroNia.Servers.BelroNiaHub;
using BelroNia.Servers.LegacyAlphabetV1;
using BelroNia.Servers.LegacyAlphabetV2;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;
using ZiggyCreatures.Caching.Fusion;

namespace BelroNia.Servers;

public static class Extensions
{
    public static void AddBelroNiaHubServerApi(this IServiceCollection @this)
    {
        @this.addApiClient();
        @this.TryAddSingleton<BelroNiaHubServerApi>();
    }

    public static void AddLegacyBelroNiaServerApi(this IServiceCollection @this)
    {
        @this.addApiClient();
        @this.TryAddSingleton<LegacyBelroNiaServerApi>();
    }

    public static void AddLegacyBelroNiaServerApiV2(this IServiceCollection @this)
    {
        @this.addApiClient();
        @this.TryAddSingleton<LegacyBelroNiaServerApiV2>();
    }

    public static void AddFishSyncServerApi(this IServiceCollection @this)
    {
        @this.addApiClient();
        @this.TryAddSingleton<FishSyncServerApi>();
    }

    private static void addApiClient(this IServiceCollection @this)
    {
        // Uses default cache options; an IFusionCache registered earlier elsewhere is kept
        // instead.
        @this.TryAddSingleton<IFusionCache>(_ => new FusionCache(new FusionCacheOptions()));
        @this.TryAddSingleton<ApiClient>();
    }
}
