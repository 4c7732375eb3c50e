using BelroNia.Updater;
using FishSyncClient.Progress;

namespace BelroNia.Tests;

public class UpdaterTests
{
    [Fact]
    public async Task LauncherUpdatesToTheLatestVersion()
    {
        using var server = new TestServer();
        var script = "#!/bin/sh\necho updated > \"$(dirname \"$0\")/ran.txt\"\n";
        server.Set("/launcher.bin", System.Text.Encoding.UTF8.GetBytes(script));
        server.SetJson("/latest.json", new { version = "2.0.0", url = server.Url + "/launcher.bin" });
        using var launcher = new TestLauncher(server);
        var updater = (AlphabetUpdater)launcher.Get<ILauncherUpdater>();

        Assert.Equal(new UpdateCheckResult(true, "2.0.0"), await updater.CheckUpdate("1.0.0"));
        Assert.Equal(new UpdateCheckResult(false, "2.0.0"), await updater.CheckUpdate("2.0.0"));

        // the running launcher is replaced by the download, which is started
        updater.LauncherFilePath = Path.Combine(launcher.BasePath, "launcher");
        File.WriteAllText(updater.LauncherFilePath, "old");
        File.SetUnixFileMode(updater.LauncherFilePath, UnixFileMode.UserRead | UnixFileMode.UserWrite | UnixFileMode.UserExecute);
        var progress = new List<ByteProgress>();
        await updater.UpdateToLatestVersion(new CmlLib.Core.Installers.SyncProgress<ByteProgress>(progress.Add), CancellationToken.None);

        Assert.Equal(script, File.ReadAllText(updater.LauncherFilePath));
        Assert.Equal(1.0, progress[^1].GetRatio());
        var ran = Path.Combine(launcher.BasePath, "ran.txt");
        for (var i = 0; i < 50 && !File.Exists(ran); i++)
            await Task.Delay(100);
        Assert.True(File.Exists(ran));
    }
}
