/*
 * Cache options for API responses: entries last three minutes, and the distributed-cache duration
 * is set to zero.
 */
using ZiggyCreatures.Caching.Fusion;

namespace BelroNia.Internals;

internal static class CachePolicies
{
    public static readonly FusionCacheEntryOptions ApiResponseCache = new()
    {
        Duration = TimeSpan.FromMinutes(3),
        DistributedCacheDuration = TimeSpan.Zero
    };
}
