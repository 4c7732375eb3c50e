/*
 * Registers the game-instance services in a dependency injection container and adds a helper that
 * loads the first listed instance. AddGameInstances adds the config-backed provider and the shared
 * GameInstanceService. GetFirstInstance lists the ids from every provider, then resolves the first
 * of them.
 */
using BelroNia.Configs;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;

namespace BelroNia.Game.Instance;
public static class Extensions
{
    public static void AddGameInstances(this IServiceCollection @this)
    {
        @this.AddConfigGameInstanceProvider();
        @this.AddGameInstance();
    }

    public static void AddConfigGameInstanceProvider(this IServiceCollection @this)
    {
        @this.AddConfigCollection<InstanceConfig>();
        @this.AddTransient<IGameInstanceProvider, GameInstanceConfigProvider>();
    }

    public static void AddGameInstance(this IServiceCollection @this)
    {
        // TryAdd keeps a single shared GameInstanceService, so calling this more than once does
        // not register it again.
        @this.TryAddSingleton<GameInstanceService>();
    }

    /// <summary>
    /// 직접 만든 서버에 쓰는 InstanceController에 종속되지 않은
    /// Instances 정보를 가져오는 코드이므로 이식성이 높음
    /// </summary>
    /// <exception cref="KeyNotFoundException"></exception>
    public static async ValueTask<GameInstance> GetFirstInstance(this GameInstanceService @this)
    {
        var instances = await @this.GetInstances();
        // First() throws InvalidOperationException when no provider lists any instance, before the
        // KeyNotFoundException below can apply.
        var instanceId = instances.First();
        
        return await @this.GetInstance(instanceId) ?? throw new KeyNotFoundException(instanceId);
    }
}
