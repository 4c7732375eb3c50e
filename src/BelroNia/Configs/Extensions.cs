/*
 * Registration helpers that add a typed config collection and add a JSON configuration source read
 * from an assembly resource.
 */
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;

namespace BelroNia.Configs;

public static class Extensions
{
    public static void AddConfigCollection<T>(this IServiceCollection @this)
        where T : IConfigCollectionItem
    {
        // TryAdd keeps the first registration, so calling this again for the same T has no effect.
        @this.TryAddSingleton<IConfigCollection<T>, ConfigCollection<T>>();
    }

    public static IConfigurationBuilder AddJsonEmbeddedResource(this IConfigurationBuilder @this, Type type, string name)
    {
        // The name must be the full manifest resource name; a missing resource throws instead of
        // silently adding no settings.
        var stream = type.Assembly.GetManifestResourceStream(name)
                     ?? throw new FileNotFoundException("Cannot find the embedded resource " + name, name);
        return @this.AddJsonStream(stream);
    }
}
