/*
 * Runs the full start path against a fake java placed first on PATH, which writes its arguments to
 * args.txt in its working directory, prints GAME_OUTPUT and exits with GAME_EXIT. signedInLauncher
 * configures an instance with sync, version and logger patchers, a quick-join server and an
 * AuthYou entry, then signs in as a fixed profile; wrapper builds a LauncherWrapper for the first
 * instance. The tests check argument order, the metrics post, the AuthYou command line, and crash
 * reporting from the exit code and output.
 */
using System.Text;
using BelroNia.ErrorReporter;
using BelroNia.ErrorReporter.ErrorReporters;
using BelroNia.ErrorReporter.Solutions;
using BelroNia.Game.Instance;
using BelroNia.Game.Launcher;
using BelroNia.Game.Patch;
using BelroNia.Sessions;
using BelroNia.UI.Wpf;
using CmlLib.Core.Auth.Microsoft;

namespace BelroNia.Tests;

public class StartGameTests
{
    /// <summary>
    /// Random for each test run, and shared by the sign-in and the argument assertions.
    /// </summary>
    private static readonly string Uuid = Guid.NewGuid().ToString("N");

    static StartGameTests()
    {
        // the game: a `java` first on PATH that records its arguments and prints GAME_OUTPUT
        var dir = Directory.CreateTempSubdirectory("java").FullName;
        var java = Path.Combine(dir, "java");
        // A POSIX shell script, so these tests need a Unix host; args.txt is read back from the
        // game directory, which is where the process runs.
        File.WriteAllText(java, "#!/bin/sh\nprintf '%s\\n' \"$@\" > args.txt\necho \"$GAME_OUTPUT\"\nexit \"${GAME_EXIT:-0}\"\n");
        File.SetUnixFileMode(java, UnixFileMode.UserRead | UnixFileMode.UserWrite | UnixFileMode.UserExecute);
        // Prepending puts this java ahead of any installed one for the whole test process.
        Environment.SetEnvironmentVariable("PATH", dir + Path.PathSeparator + Environment.GetEnvironmentVariable("PATH"));
    }

    private static async Task<TestLauncher> signedInLauncher(TestServer server)
    {
        // The version json is delivered through the bucket, and FishSyncPatcher comes first in
        // PatcherType, so the file exists before CmlLibMinecraftPatcher reads it.
        var version = server.File("versions/1.20/1.20.json", GamePatcherTests.VersionJson(server));
        server.SetJson("/buckets/main/files", new { lastUpdated = "2026-05-01T00:00:00+00:00", files = new[] { version } });
        using var log4j = typeof(TestLauncher).Assembly.GetManifestResourceStream("log4j.xml")!;
        var sha1 = FishSyncClient.ChecksumAlgorithms.ComputeSHA1(log4j);
        // The AuthYou Host ends in a backslash and ServerId holds quotes, to exercise argument
        // escaping.
        var launcher = new TestLauncher(server, $$"""
            "Instances": [ { "Id": "main", "PatcherType": [ "FishSyncPatcher", "CmlLibMinecraftPatcher", "MinecraftLoggerPatcher" ], "LauncherType": "CmlLibMinecraftLauncher" } ],
            "FishSyncServer": [ { "Id": "main", "Host": "{{server.Url}}" } ],
            "InstanceMetadata": [ { "Id": "main", "StartVersion": "1.20", "QuickMultiplayerServer": "play.example:25566" } ],
            "AuthYou": [ { "Id": "main", "Host": "C:\\auth\\", "ServerId": "id \"q\"" } ],
            {{GamePatcherTests.LoggerConfig(sha1)}}
            """);
        JELoginHandler.GameOwnerProfile = ("Steve", Uuid);
        await launcher.Get<MinecraftSessionService>().AuthenticateInteractively();
        launcher.Setting.Xmx = 2048;
        launcher.Setting.Xms = 512;
        // The quoted part reaches java as the single argument -Dspace=a b.
        launcher.Setting.JVMArguments = "-Dfoo=bar \"-Dspace=a b\"";
        return launcher;
    }

    private static async Task<LauncherWrapper> wrapper(TestLauncher launcher) =>
        launcher.Get<LauncherWrapperFactory>().Create(await launcher.Get<GameInstanceService>().GetFirstInstance());

    [Fact]
    public async Task StartGamePatchesThenLaunches()
    {
        using var server = new TestServer();
        using var launcher = await signedInLauncher(server);
        var game = await wrapper(launcher);
        var started = false;
        game.GameStarted += (_, _) => started = true;

        await game.Start();

        Assert.True(started);
        var args = File.ReadAllLines(launcher.GamePath("args.txt"));
        Assert.Equal("client", File.ReadAllText(launcher.GamePath("versions/1.20/1.20.jar")));
        // The first five arguments are the heap sizes in megabytes, the user JVM arguments split
        // on quotes, and then the logger argument with ${path} replaced by the logger file's path.
        Assert.Equal(new[] { "-Xmx2048m", "-Xms512m", "-Dfoo=bar", "-Dspace=a b",
            "-Dlog4j.configurationFile=" + launcher.GamePath("assets/log_configs/client-1.12.xml") }, args[..5]);
        Assert.True(File.Exists(launcher.GamePath("assets/log_configs/client-1.12.xml")));
        Assert.Equal(new[] { "--username", "Steve", "--uuid", Uuid }, args.SkipWhile(a => a != "--username").Take(4));
        // play.example:25566 is split into --server and --port at the end of the list.
        Assert.Equal(new[] { "--server", "play.example", "--port", "25566" }, args[^4..]);

        // the launch result is posted without being awaited
        for (var i = 0; i < 50 && !server.Posted("/metrics").Any(); i++)
            await Task.Delay(100);
        Assert.Equal("{\"instanceId\":\"main\",\"success\":true}", Assert.Single(server.Posted("/metrics")));
    }

    [Fact]
    public async Task AuthYouWrapsTheGameArguments()
    {
        using var server = new TestServer();
        using var launcher = await signedInLauncher(server);
        // CreateProcess is called here without a patch step, so the version file is written
        // directly.
        launcher.WriteGameFile("versions/1.20/1.20.json", GamePatcherTests.VersionJson(server));

        var game = await launcher.Get<GameLauncherService>().GetRequiredLauncher("AuthYouMinecraftLauncher").CreateProcess("main");

        Assert.Equal(launcher.GamePath("ay/AuthYou2Client.exe"), game.Process.StartInfo.FileName);
        var arguments = game.Process.StartInfo.Arguments;
        // The first double-quoted token is base64 of the UTF-8 game arguments.
        var minecraftArguments = Encoding.UTF8.GetString(Convert.FromBase64String(arguments.Split('"')[1]));
        Assert.Contains("--username Steve", minecraftArguments);
        // Guid.Parse formats the undashed Uuid with dashes, the quotes in the server id are
        // backslash-escaped, and the host's trailing backslash is doubled before its closing
        // quote.
        Assert.Contains($" \"id \\\"q\\\"\" \"{Guid.Parse(Uuid)}\" \"C:\\auth\\\\\" \"{launcher.GameDirectory}\" ", arguments);
    }

    [Fact]
    public async Task CrashIsReportedWithTheLastOutput()
    {
        using var server = new TestServer();
        using var launcher = await signedInLauncher(server);
        var trace = ErrorReportTests.Initialize(launcher);
        var game = await wrapper(launcher);
        GameCrashEvent? crash = null;
        game.GameCrashed += (_, e) => crash = e;
        // These variables are process-wide and read by the fake java, so finally clears them and
        // later tests get a normal exit.
        Environment.SetEnvironmentVariable("GAME_OUTPUT", "java.lang.OutOfMemoryError: Java heap space");
        Environment.SetEnvironmentVariable("GAME_EXIT", "1");
        try
        {
            await game.Start();
        }
        finally
        {
            Environment.SetEnvironmentVariable("GAME_OUTPUT", null);
            Environment.SetEnvironmentVariable("GAME_EXIT", null);
        }

        Assert.Equal((1, "main"), (crash!.ExitCode, crash.InstanceId));
        Assert.Contains("java.lang.OutOfMemoryError: Java heap space", crash.Log);
        // A crashed start leaves the stored version empty.
        Assert.Equal("", await launcher.Get<PatchVersionService>().GetCurrentVersion("main"));

        var report = await trace.Report(crash, ErrorContexts.MinecraftCrash, true);
        Assert.Equal("MinecraftCrashLog_03", report.Id);
        Assert.StartsWith("ExitCode: 1\nInstance: main", report.ErrorLog);
        var sender = Assert.IsType<CrashLogSender>(Assert.Single(report.Solutions));

        // The test window answers yes to the confirmation, so the sender goes ahead and posts the
        // log.
        launcher.Window.ConfirmAnswer = true;
        await sender.Execute(report, CancellationToken.None);
        Assert.Contains(server.Posted("/errors"), body => body.Contains("OutOfMemoryError"));
        // The alert text starts with the completion message shown after sending.
        Assert.StartsWith("전송 완료", launcher.Window.Alerts.Single());
    }
}
