// Replacement for the unserved FishSyncClient package: the installed version, kept in a file.
namespace FishSyncClient.Versions;

public class VersionManager(string filePath)
{
    public async Task<string> GetCurrentVersion() =>
        File.Exists(filePath) ? (await File.ReadAllTextAsync(filePath)).Trim() : "";

    public async Task<bool> CheckNewVersion(string sourceVersion) =>
        await GetCurrentVersion() != sourceVersion;

    public Task UpdateVersion(string version) => File.WriteAllTextAsync(filePath, version);
}
