/*
 * Applies a zip patch, stored as an embedded resource, to an instance's game directory. Patch asks
 * PatchVersionService whether the config's PatchVersion is new, and runs ForcePatch only if it is.
 * ForcePatch deletes the files that match an include glob and no exclude glob. It then extracts
 * the zip over the directory, reporting progress, and stores the version last. If extraction
 * throws, the stored version is not updated.
 */
using BelroNia.Configs;
using BelroNia.Services;
using DotNet.Globbing;
using Microsoft.Extensions.Logging;
using ICSharpCode.SharpZipLib.Zip;

namespace BelroNia.Game.Patch
{
    [GamePatcher("ZipPatcher")]
    public class ZipPatcher : IGamePatcher
    {
        private readonly IConfigCollection<ZipPatchConfig> _config;
        private readonly ILauncherPath _path;
        private readonly PatchVersionService _versionManager;
        private readonly EmbeddedResourceService _embeddedResourceService;
        private readonly ILogger<ZipPatcher> _logger;

        public ZipPatcher(ILauncherPath launcherPath, PatchVersionService versionManager, IConfigCollection<ZipPatchConfig> options, EmbeddedResourceService embeddedResourceService, ILogger<ZipPatcher> logger)
        {
            _path = launcherPath;
            _versionManager = versionManager;
            _config = options;
            _embeddedResourceService = embeddedResourceService;
            _logger = logger;
        }
        
        public async ValueTask Patch(string instanceId, IProgress<PatchEventArgs> messageEvent, IProgress<FishSyncClient.Progress.ByteProgress> progressEvent, CancellationToken cancellationToken)
        {
            var config = _config.GetFirstMatchedConfig(instanceId) ?? throw new KeyNotFoundException(instanceId);
            var hasNewVersion = await _versionManager.CheckNewVersion(instanceId, config.PatchVersion);

            if (hasNewVersion)
            {
                await ForcePatch(instanceId, messageEvent, progressEvent, cancellationToken);
            }
        }

        public async ValueTask ForcePatch(string instanceId, IProgress<PatchEventArgs> messageEvent, IProgress<FishSyncClient.Progress.ByteProgress> progressEvent, CancellationToken cancellationToken)
        {
            var root = _path.GetGameDirectory(instanceId);
            var config = _config.GetFirstMatchedConfig(instanceId) ?? throw new KeyNotFoundException(instanceId);

            _logger.LogInformation("Start patch for {InstanceId}, version {Version}", instanceId, config.PatchVersion);

            // Lists every file under the game directory. Each path keeps its path relative to the
            // root in SubPath.
            var files = FishSyncClient.RootedPath.FromDirectory(root, new());

            var includePatterns = config.Includes.Select(include => Glob.Parse(include)).ToList();
            var excludePatterns = config.Excludes.Select(exclude => Glob.Parse(exclude)).ToList();
            var filteredFiles = files
                .Where(path => includePatterns.Any(includePattern => includePattern.IsMatch(path.SubPath)))
                .Where(path => excludePatterns.All(excludePattern => !excludePattern.IsMatch(path.SubPath)))
                .Select(path => FishSyncClient.RootedPath.Create(root, path.SubPath, new()))
                .ToList();

            foreach (var file in filteredFiles)
            {
                var fullPath = file.GetFullPath();
                _logger.LogInformation("Delete file {Path}", fullPath);
                File.Delete(fullPath);
            }

            // The resource is looked up after the deletions above. The using statement disposes
            // the stream once extraction finishes.
            using var zipStream = _embeddedResourceService.GetResource(config.ResourceKey) ?? throw new KeyNotFoundException("Cannot find a resource named " + config.ResourceKey);
            await unzip(zipStream, root, progressEvent);

            // A null PatchVersion is stored as an empty string.
            await _versionManager.UpdateVersion(instanceId, config.PatchVersion ?? "");
        }

        private async Task unzip(Stream inStream, string path, IProgress<FishSyncClient.Progress.ByteProgress>? progress)
        {
            using var zip = new ZipInputStream(inStream);
            
            // Length needs a seekable stream. It is the total compressed size, which the progress
            // reports measure against.
            var length = inStream.Length;
            ZipEntry? entry;
            while ((entry = zip.GetNextEntry()) != null)
            {
                // The entry name is joined directly onto the game directory.
                var filePath = Path.Combine(path, entry.Name);
                var fileName = Path.GetFileName(filePath);
                // Entries without a file name, such as directory entries ending in "/", are
                // skipped. Their folders are created from the file paths instead.
                if (string.IsNullOrEmpty(fileName))
                    continue;
                
                var directory = Path.GetDirectoryName(filePath);
                if (!string.IsNullOrEmpty(directory))
                {
                    Directory.CreateDirectory(directory);
                }

                // File.Create overwrites any existing file at that path.
                using (FileStream zFileStream = File.Create(filePath))
                {
                    // ZipInputStream reads only the current entry, so each copy stops at the end
                    // of that entry's data.
                    await zip.CopyToAsync(zFileStream);
                    // Progress is reported once per written file, as the stream position against
                    // the total length.
                    progress?.Report(new(length, zip.Position));
                }
            }
        }

        /// <summary>
        /// Runs the same version check as Patch but changes nothing.
        /// </summary>
        public async ValueTask<bool> CheckNewVersion(string instanceId)
        {
            var config = _config.GetFirstMatchedConfig(instanceId) ?? throw new KeyNotFoundException(instanceId);
            return await _versionManager.CheckNewVersion(instanceId, config.PatchVersion);
        }
    }
}
