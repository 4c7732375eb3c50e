/*
 * Updates the launcher itself: a JSON document at the configured LatestVersionUrl names the latest
 * Version and its download Url. CheckUpdate compares that version with the caller's by plain
 * string inequality, so any difference, even to an older version, counts as an update.
 * UpdateToLatestVersion reads the document again, downloads beside the running executable, swaps
 * the files and starts the new copy.
 */
using System.Diagnostics;
using System.Net.Http.Json;
using BelroNia.Configs;
using BelroNia.Internals;
using FishSyncClient.Progress;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;

namespace BelroNia.Updater;

public class AlphabetUpdater : ILauncherUpdater
{
    private readonly IHttpClientFactory _httpClientFactory;
    private readonly IOptions<UpdaterConfig> _config;
    private readonly ILogger<AlphabetUpdater> _logger;

    public AlphabetUpdater(IHttpClientFactory httpClientFactory, IOptions<UpdaterConfig> config, ILogger<AlphabetUpdater> logger)
    {
        _httpClientFactory = httpClientFactory;
        _config = config;
        _logger = logger;
    }

    // the running launcher, replaced by the new one
    internal string LauncherFilePath { get; set; } = Environment.ProcessPath ?? "";

    public async Task<UpdateCheckResult> CheckUpdate(string currentVersion)
    {
        var latest = await getLatestVersion();
        return new UpdateCheckResult(latest.Version != currentVersion, latest.Version);
    }

    public async Task UpdateToLatestVersion(IProgress<ByteProgress> progress, CancellationToken cancellationToken)
    {
        var latest = await getLatestVersion();
        // For launcher.exe the download lands in launcher.exe.new, and the running file becomes
        // launcher.exe.old.
        var newPath = LauncherFilePath + ".new";
        var oldPath = LauncherFilePath + ".old";

        _logger.LogInformation("Download {Version} from {Url}", latest.Version, latest.Url);
        await HttpClientDownloadHelper.DownloadFileAsync(_httpClientFactory.CreatePollyClient(),
            new Uri(latest.Url), -1, newPath, progress, cancellationToken);
        // A cancel that arrives after the download has finished still stops before any file is
        // moved.
        cancellationToken.ThrowIfCancellationRequested();

        if (!OperatingSystem.IsWindows())
            File.SetUnixFileMode(newPath, File.GetUnixFileMode(LauncherFilePath));
        // The running file is renamed rather than overwritten; overwrite true replaces an .old
        // file already there.
        File.Move(LauncherFilePath, oldPath, true);
        File.Move(newPath, LauncherFilePath);
        // Starts the new launcher; the current process is not ended here.
        Process.Start(new ProcessStartInfo(LauncherFilePath) { UseShellExecute = false });
    }

    private async Task<LatestVersion> getLatestVersion()
    {
        return await _httpClientFactory.CreatePollyClient()
                   .GetFromJsonAsync<LatestVersion>(_config.Value.LatestVersionUrl)
               ?? throw new InvalidOperationException("Empty response from the update server");
    }

    private record LatestVersion(string Version, string Url);
}
