/*
 * Asks each registered provider in turn and returns the first non-null result; providers after
 * that one are not called.
 */
using FishSyncClient.Files;

namespace BelroNia.FishSyncServer;

public class FishSyncServerService(IEnumerable<IFishSyncServer> providers)
{
    private readonly IEnumerable<IFishSyncServer> _providers = providers;
    
    public async Task<FishSyncerData?> GetSyncerData(string id)
    {
        foreach (var provider in _providers)
        {
            var res = await provider.GetSyncerData(id);

            if (res != null)
            {
                return res;
            }
        }

        return null;
    }

    public async Task<IEnumerable<SyncFile>> GetSyncFilesWithPrefix(string id, string prefix)
    {
        var syncer = await GetSyncerData(id);
        if (syncer == null)
        {
            throw new KeyNotFoundException(id);
        }

        // Filters lazily on each sync file's SubPath. An id that no provider knows throws
        // KeyNotFoundException rather than returning an empty list.
        return syncer.SyncFiles.Where(file => file.Path.SubPath.StartsWith(prefix));
    }
}
