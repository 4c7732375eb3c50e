/*
 * Drives AlphabetUpdater against a TestServer. It checks version comparison, then replaces a
 * launcher file in the temporary base folder with a served shell script and waits for that script
 * to run. Between those steps it shows that a failed download leaves the old file and a cancelled
 * one ends in cancellation, using HttpClientDownloadHelper directly for the cancellation cases.
 */
using BelroNia.Internals;
using BelroNia.Updater;
using FishSyncClient.Progress;

namespace BelroNia.Tests;

public class UpdaterTests
{
    // a destination whose writes ask for cancellation, as a user does part way through a download
    private sealed class CancellingStream(CancellationTokenSource cancel) : MemoryStream
    {
        public override ValueTask WriteAsync(ReadOnlyMemory<byte> buffer, CancellationToken cancellationToken = default)
        {
            // Cancels before the write goes through, so cancellation arises while bytes are being
            // copied rather than from progress reporting.
            cancel.Cancel();
            return base.WriteAsync(buffer, cancellationToken);
        }
    }

    [Fact]
    public async Task LauncherUpdatesToTheLatestVersion()
    {
        using var server = new TestServer();
        // When started, the script writes ran.txt beside itself, giving the test visible proof
        // that the new launcher was run.
        var script = "#!/bin/sh\necho updated > \"$(dirname \"$0\")/ran.txt\"\n";
        server.Set("/launcher.bin", System.Text.Encoding.UTF8.GetBytes(script));
        server.SetJson("/latest.json", new { version = "2.0.0", url = server.Url + "/launcher.bin" });
        using var launcher = new TestLauncher(server);
        var updater = (AlphabetUpdater)launcher.Get<ILauncherUpdater>();

        // Latest 2.0.0 against current 1.0.0 means an update; against 2.0.0 it does not, and the
        // latest version is reported either way.
        Assert.Equal(new UpdateCheckResult(true, "2.0.0"), await updater.CheckUpdate("1.0.0"));
        Assert.Equal(new UpdateCheckResult(false, "2.0.0"), await updater.CheckUpdate("2.0.0"));

        // the running launcher is replaced by the download, which is started
        updater.LauncherFilePath = Path.Combine(launcher.BasePath, "launcher");
        File.WriteAllText(updater.LauncherFilePath, "old");
        // Gives the file read, write and execute bits for its owner; SetUnixFileMode throws on
        // Windows, so this test needs a Unix host.
        File.SetUnixFileMode(updater.LauncherFilePath, UnixFileMode.UserRead | UnixFileMode.UserWrite | UnixFileMode.UserExecute);
        var progress = new List<ByteProgress>();
        var report = new CmlLib.Core.Installers.SyncProgress<ByteProgress>(progress.Add);

        // an error status is no download: the running launcher stays
        server.SetJson("/latest.json", new { version = "2.0.0", url = server.Url + "/missing.bin" });
        // TestServer answers the GET for missing.bin with 404, which surfaces as
        // HttpRequestException, and the launcher file still reads old.
        await Assert.ThrowsAsync<HttpRequestException>(() => updater.UpdateToLatestVersion(report, CancellationToken.None));
        Assert.Equal("old", File.ReadAllText(updater.LauncherFilePath));

        // a download cancelled part way does not end as a completed one
        using var cancel = new CancellationTokenSource();
        // The progress callback cancels on its first report, and any OperationCanceledException
        // subtype satisfies the assertion.
        await Assert.ThrowsAnyAsync<OperationCanceledException>(() => HttpClientDownloadHelper.DownloadFileAsync(new HttpClient(),
            new Uri(server.Url + "/launcher.bin"), -1, new MemoryStream(), new CmlLib.Core.Installers.SyncProgress<ByteProgress>(_ => cancel.Cancel()), cancel.Token));
        using var cancelCopy = new CancellationTokenSource();
        await Assert.ThrowsAnyAsync<OperationCanceledException>(() => HttpClientDownloadHelper.DownloadFileAsync(new HttpClient(),
            new Uri(server.Url + "/launcher.bin"), -1, new CancellingStream(cancelCopy), null, cancelCopy.Token));

        server.SetJson("/latest.json", new { version = "2.0.0", url = server.Url + "/launcher.bin" });
        await updater.UpdateToLatestVersion(report, CancellationToken.None);

        Assert.Equal(script, File.ReadAllText(updater.LauncherFilePath));
        // The final progress report must show a ratio of 1.0.
        Assert.Equal(1.0, progress[^1].GetRatio());
        var ran = Path.Combine(launcher.BasePath, "ran.txt");
        // Polls up to 50 times at 100 ms, about five seconds, for the started script to leave its
        // file.
        for (var i = 0; i < 50 && !File.Exists(ran); i++)
            await Task.Delay(100);
        Assert.True(File.Exists(ran));
    }
}
