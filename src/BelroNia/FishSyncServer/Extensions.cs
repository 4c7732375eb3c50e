/*
 * Registers FishSyncServerService and each IFishSyncServer provider, along with its config
 * collection and server API clients. Providers are added with AddTransient, which appends, so the
 * service receives them in registration order: hub, legacy V1, legacy V2, then the fish API
 * server. The first non-null answer wins.
 */
using BelroNia.Configs;
using BelroNia.Servers;
using BelroNia.Servers.BelroNiaHub;
using BelroNia.Servers.LegacyAlphabetV1;
using BelroNia.Servers.LegacyAlphabetV2;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;

namespace BelroNia.FishSyncServer;

public static class Extensions
{
    public static void AddFishSyncServers(this IServiceCollection @this)
    {
        @this.AddFishServer();
        @this.AddBelroNiaHubSyncServer();
        @this.AddLegacyAlphabetSyncServer();
        @this.AddLegacyAlphabetSyncServerV2();
        @this.AddFishSyncApiServer();
    }
    
    public static void AddFishServer(this IServiceCollection @this)
    {
        // TryAdd keeps any existing registration, so calling this more than once adds nothing.
        @this.TryAddTransient<FishSyncServerService>();
    }
    
    public static void AddBelroNiaHubSyncServer(this IServiceCollection @this)
    {
        @this.AddConfigCollection<BelroNiaHubConfig>();
        @this.AddBelroNiaHubServerApi();
        @this.AddLegacyBelroNiaServerApi();
        @this.AddFishSyncServerApi();
        // Unlike the service registration, this appends every time, so calling the method twice
        // would query the hub provider twice per lookup.
        @this.AddTransient<IFishSyncServer, BelroNiaHubSyncServer>();
    }
    
    public static void AddLegacyAlphabetSyncServer(this IServiceCollection @this)
    {
        @this.AddConfigCollection<LegacyBelroNiaServerConfig>();
        @this.AddLegacyBelroNiaServerApi();
        @this.AddTransient<IFishSyncServer, LegacyAlphabetSyncServer>();
    }

    public static void AddLegacyAlphabetSyncServerV2(this IServiceCollection @this)
    {
        @this.AddConfigCollection<LegacyBelroNiaServerV2Config>();
        @this.AddLegacyBelroNiaServerApiV2();
        @this.AddTransient<IFishSyncServer, LegacyAlphabetSyncServerV2>();
    }

    public static void AddFishSyncApiServer(this IServiceCollection @this)
    {
        @this.AddConfigCollection<FishSyncServerConfig>();
        @this.AddFishSyncServerApi();
        @this.AddTransient<IFishSyncServer, FishSyncApiServer>();
    }
}
