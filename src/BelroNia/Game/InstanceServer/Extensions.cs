/*
 * Registers the instance metadata service and four metadata providers, each with its config
 * collection. The hub and the two legacy server providers also get their API client. An
 * IEnumerable<IInstanceMetadataProvider> yields the providers in the order of the calls below:
 * hub, legacy, legacy v2, then the plain config provider.
 */
using BelroNia.Configs;
using BelroNia.Servers;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;

namespace BelroNia.Game.InstanceServer;
public static class Extensions
{
    public static void AddInstanceMetadataServices(this IServiceCollection @this)
    {
        @this.AddInstanceMetadata();
        @this.AddBelroNiaHubConfigProvider();
        @this.AddLegacyBelroNiaServerConfigProvider();
        @this.AddLegacyBelroNiaServerV2ConfigProvider();
        @this.AddInstanceMetadataConfigProvider();
    }

    public static void AddInstanceMetadata(this IServiceCollection @this)
    {
        // Transient: a new InstanceMetadataService for each resolve. TryAdd skips it if one is
        // already registered.
        @this.TryAddTransient<InstanceMetadataService>();
    }

    public static void AddBelroNiaHubConfigProvider(this IServiceCollection @this)
    {
        @this.AddConfigCollection<BelroNiaHubConfig>();
        @this.AddBelroNiaHubServerApi();
        // Plain AddTransient adds another registration on every call, so calling this method twice
        // gives two hub providers.
        @this.AddTransient<IInstanceMetadataProvider, BelroNiaHubServerConfigProvider>();
    }

    public static void AddLegacyBelroNiaServerConfigProvider(this IServiceCollection @this)
    {
        @this.AddConfigCollection<LegacyBelroNiaServerConfig>();
        @this.AddLegacyBelroNiaServerApi();
        @this.AddTransient<IInstanceMetadataProvider, LegacyBelroNiaServerConfigProvider>();
    }

    public static void AddLegacyBelroNiaServerV2ConfigProvider(this IServiceCollection @this)
    {
        @this.AddConfigCollection<LegacyBelroNiaServerV2Config>();
        @this.AddLegacyBelroNiaServerApiV2();
        @this.AddTransient<IInstanceMetadataProvider, LegacyBelroNiaServerV2ConfigProvider>();
    }

    public static void AddInstanceMetadataConfigProvider(this IServiceCollection @this)
    {
        @this.AddConfigCollection<InstanceMetadataConfig>();
        // Config-only metadata is registered last, so it comes after the server-backed providers
        // in enumeration order.
        @this.AddTransient<IInstanceMetadataProvider, InstanceMetadataConfigProvider>();
    }
}
