/*
 * Sync result shared by all providers; every property starts empty, so Version is "" unless a
 * source sets it.
 */
using FishSyncClient;
using FishSyncClient.Files;

namespace BelroNia.FishSyncServer;

public class FishSyncerData
{
    public IEnumerable<SyncFile> SyncFiles { get; set; } = [];
    public string Version { get; set; } = "";
    public IEnumerable<string> Excludes { get; set; } = [];
    public IEnumerable<string> AlwaysUpdates { get; set; } = [];
}
