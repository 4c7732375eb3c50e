/*
 * Builds a service provider wired like the launcher's own, backed by in-memory JSON configuration
 * that points updates, error reports and metrics at a TestServer and keeps files in a temporary
 * folder. Tests take services through Get and the convenience properties, write files into the
 * main game directory, and run patchers. TestWindowManager and TestWindow replace the UI so alerts
 * and confirmations can be scripted and inspected. Disposing the launcher disposes the provider.
 */
using System.Text;
using BelroNia.Configs;
using BelroNia.ErrorReporter;
using BelroNia.FishSyncServer;
using BelroNia.Game.Instance;
using BelroNia.Game.InstanceServer;
using BelroNia.Game.Launcher;
using BelroNia.Game.Patch;
using BelroNia.MinecraftServerStatusClients;
using BelroNia.MinecraftSessions;
using BelroNia.Services;
using BelroNia.UI;
using BelroNia.UI.Wpf;
using BelroNia.UserSettings;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace BelroNia.Tests;

// the launcher composed as App.addServices does, with a launcher.json-like configuration
// pointing at a loopback server and a temporary base folder
public sealed class TestLauncher : IDisposable
{
    public TestLauncher(TestServer server, string sections = "", string? basePath = null,
        Action<IServiceCollection>? configure = null)
    {
        Server = server;
        BasePath = basePath ?? Directory.CreateTempSubdirectory("belronia").FullName;
        // These are process-wide statics, so every new TestLauncher redirects them for all code in
        // the process; the assembly attribute above keeps tests from running at the same time.
        BelroNiaConstants.ErrorReportServer = server.Url + "/errors";
        BelroNiaConstants.MetricServer = server.Url + "/metrics";

        // With $$, single braces stay literal JSON and only doubled braces interpolate;
        // backslashes are doubled so a Windows path such as C:\Temp\x is written as C:\\Temp\\x
        // and stays a valid JSON string.
        var json = $$"""
        {
          "Launcher": { "LauncherName": "BelroNia", "LauncherVersion": "1.0.0", "UseAppMutex": true },
          "LauncherPath": { "BasePath": "{{BasePath.Replace("\\", "\\\\")}}" },
          "Updater": { "LatestVersionUrl": "{{server.Url}}/latest.json" }
        }
        """;
        var configuration = new ConfigurationBuilder()
            .AddJsonStream(new MemoryStream(Encoding.UTF8.GetBytes(json)))
            .AddJsonStream(new MemoryStream(Encoding.UTF8.GetBytes("{" + sections + "}")))
            .Build();

        var services = new ServiceCollection();
        services.AddLogging();
        services.AddSingleton<IConfiguration>(configuration);
        services.AddHttpClient();
        services.AddPollyHttpClient();
        // Data-annotation checks run when an options value is first resolved, not while the
        // provider is built.
        services.AddOptions<LauncherConfig>().Bind(configuration.GetSection(LauncherConfig.Name)).ValidateDataAnnotations();
        services.AddOptions<LauncherPathConfig>().Bind(configuration.GetSection(LauncherPathConfig.Name)).ValidateDataAnnotations();
        services.AddOptions<UpdaterConfig>().Bind(configuration.GetSection(UpdaterConfig.Name)).ValidateDataAnnotations();

        services.AddLauncherPathConfig();
        services.AddTransient<LauncherWrapperFactory>();
        services.AddFishSyncServers();
        services.AddGameInstances();
        services.AddInstanceMetadataServices();
        services.AddGamePatchers();
        services.AddGameLaunchers();
        services.AddAuthYouMinecraftLauncher();
        services.AddMinecraftSession();
        services.AddWebView2AuthenticationHandler();
        services.AddMsalCodeFlowAuthenticationHandler();
        services.AddSingleton<ErrorTraceService>();
        services.AddTransient<MetricSender>();
        services.AddWindowManager<TestWindowManager>();
        services.AddJsonSettingService<UserSetting>();
        services.AddEmbeddedResource<TestLauncher>();
        services.AddTransient<IMinecraftServerStatusClient, AlphabetMcStatusClient>();
        services.AddNaverCafe();
        services.AddAlphabetUpdater();
        // Called last so a test's registrations come after the defaults and take precedence when a
        // single service is resolved.
        configure?.Invoke(services);

        Services = services.BuildServiceProvider();
    }

    public TestServer Server { get; }
    public string BasePath { get; }
    public ServiceProvider Services { get; }
    public string GameDirectory => Services.GetRequiredService<ILauncherPath>().GetGameDirectory("main");
    public UserSetting Setting => Services.GetRequiredService<IUserSettingService>().Value;
    /// <summary>
    /// The cast holds while the registered window manager is TestWindowManager, whose main window
    /// is always a TestWindow.
    /// </summary>
    public TestWindow Window => (TestWindow)Services.GetRequiredService<IWindowManager>().GetMainWindow();

    public T Get<T>() where T : notnull => Services.GetRequiredService<T>();

    public string GamePath(string subPath) => Path.Combine(GameDirectory, subPath);

    public void WriteGameFile(string subPath, string content)
    {
        // Parent folders are created first so a nested path such as mods/a.jar can be written into
        // a fresh game directory.
        Directory.CreateDirectory(Path.GetDirectoryName(GamePath(subPath))!);
        File.WriteAllText(GamePath(subPath), content);
    }

    /// <summary>
    /// Always targets the instance named main, the same one GameDirectory resolves, with the two
    /// optional arguments left null.
    /// </summary>
    public Task Patch(params string[] patchers) =>
        Get<GamePatcherService>().Patch("main", patchers, null, null, CancellationToken.None);

    public void Dispose() => Services.Dispose();
}

public class TestWindowManager : IWindowManager
{
    /// <summary>
    /// One window for the manager's lifetime, so state set on it is seen by every caller of
    /// GetMainWindow.
    /// </summary>
    private readonly TestWindow _window = new();

    public void AddWindow(IWindow window) { }
    public void CloseAllSubWindows() { }
    public void CloseWindow(IWindow window) { }
    public IWindow GetMainWindow() => _window;
    public void SwitchMainWindow(IWindow newWindow) { }
    /// <summary>
    /// Runs the action at once on the calling thread instead of marshalling it to a UI thread.
    /// </summary>
    public Task<T> Invoke<T>(Func<T> action) => Task.FromResult(action());
}

public class TestWindow : IWindow
{
    /// <summary>
    /// Returned as the answer to every confirmation, letting a test choose the user's reply
    /// beforehand.
    /// </summary>
    public bool ConfirmAnswer { get; set; }
    public List<string> Alerts { get; } = new();

    public bool IsClosed => false;
    public void SetPage(IPage page) { }
    public void ShowDialog(IDialog dialog) { }
    public void ShowLoading() { }
    public void ClearLoading() { }
    public void CloseWindow() { }

    public Task ShowAlert(string message)
    {
        Alerts.Add(message);
        return Task.CompletedTask;
    }

    public Task<bool> ShowConfirm(string message) => Task.FromResult(ConfirmAnswer);
}
