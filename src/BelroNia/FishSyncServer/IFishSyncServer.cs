/*
 * Asynchronously fetches syncer data for an id; the result may be null.
 */
namespace BelroNia.FishSyncServer;

public interface IFishSyncServer
{
    ValueTask<FishSyncerData?> GetSyncerData(string id);
}
