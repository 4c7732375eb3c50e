/*
 * Boots the WPF launcher: it sets up Serilog to write to the console and to a rolling file, shows
 * the launcher window in its loading state, then builds and runs a generic host that holds
 * configuration, services and views. Configuration comes only from an embedded launcher.json, and
 * three option sections are validated when the host starts. The app shuts down only explicitly, so
 * once the host stops or fails the process calls Environment.Exit itself. Failures during startup,
 * and unhandled exceptions from any thread, go through handleApplicationException, which reports
 * through ErrorTraceService once the host is built and otherwise only logs.
 */
using BelroNia.Configs;
using BelroNia.ErrorReporter;
using BelroNia.ErrorReporter.ErrorReporters;
using BelroNia.FishSyncServer;
using BelroNia.Game.Instance;
using BelroNia.Game.InstanceServer;
using BelroNia.Game.Launcher;
using BelroNia.Game.Patch;
using BelroNia.MinecraftSessions;
using BelroNia.MinecraftServerStatusClients;
using BelroNia.Services;
using BelroNia.UI.Wpf.Dialogs;
using BelroNia.UI.Wpf.Pages;
using BelroNia.UI.Wpf.Windows;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Serilog;
using System.IO;
using System.Windows;

namespace BelroNia.UI.Wpf;

public partial class App : Application
{
    /// <summary>
    /// Evaluates to "BelroNia.UI.Wpf", because nameof yields only the last identifier of each name.
    /// </summary>
    public static readonly string AppName = nameof(BelroNia) + "." + nameof(UI) + "." + nameof(Wpf);

    /// <summary>
    /// Hides Application.Current with a typed version; the cast throws if the running Application
    /// is not this class.
    /// </summary>
    public new static App Current => (App)Application.Current;

    public LauncherWindow LauncherWindow { get; private set; } = default!;

    /// <summary>
    /// Stays null until the host has been built, which is why handleApplicationException checks for
    /// null before reporting.
    /// </summary>
    private ErrorTraceService ErrorTraceService { get; set; } = null!;

    private async void Application_Startup(object sender, StartupEventArgs e)
    {
        var outputTemplate = "{Timestamp:yyyy-MM-dd HH:mm:ss.fff zzz} [{Level:u3}] [{SourceContext}] {Message:lj}{NewLine}{Exception}";
        // Log files go in a logs folder under the base directory; each file is capped at 128 MiB
        // (134,217,728 bytes), and a new file is started when the cap is reached.
        Log.Logger = new LoggerConfiguration()
            .WriteTo.Console(outputTemplate: outputTemplate)
            .WriteTo.File(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "logs", "launcher.log"),
            outputTemplate: outputTemplate,
            fileSizeLimitBytes: 128L * 1024 * 1024,
            rollOnFileSizeLimit: true)
            .CreateLogger();
        // Hooked before anything else runs, so crashes on any thread are reported and the log is
        // flushed.
        AppDomain.CurrentDomain.UnhandledException += CurrentDomain_UnhandledException;

        // With OnExplicitShutdown, closing windows does not end the app; the process ends only
        // through the Environment.Exit calls below.
        ShutdownMode = ShutdownMode.OnExplicitShutdown;

        // Init launcher window
        LauncherWindow = LauncherWindow.CreateWideLauncherWindow();
        LauncherWindow.Show();
        // The window is shown before the host is built, so the user sees a loading state while
        // services start.
        LauncherWindow.ShowLoading();

        // Prepare HostApplication

        var appBuilder = createApplicationBuilder();

        try
        {
            // Build sits inside the try so that registration and validation errors are caught too;
            // ErrorTraceService is resolved right after it so later failures can be reported.
            var host = appBuilder.Build();
            ErrorTraceService = host.Services.GetRequiredService<ErrorTraceService>();

            // RunAsync starts the hosted services, including WpfLauncherHostService, and returns
            // only when the host stops.
            await host.RunAsync();
        }
        catch (LauncherInitializationException ex)
        {
            // Only the message is shown; the finally block then flushes the log and exits with
            // code 0.
            MessageBox.Show(ex.Message);
        }
        catch (Exception ex)
        {
            await handleApplicationException(ex);
            // Environment.Exit called inside a catch block ends the process without running the
            // finally block, so this path exits with code 1.
            Environment.Exit(1);
        }
        finally
        {
            // Flushes buffered log events before the process exits with code 0.
            await Log.CloseAndFlushAsync();
            Environment.Exit(0);
        }
    }

    /// <summary>
    /// Raised for exceptions that no handler caught, on whichever thread threw them.
    /// </summary>
    private void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
    {
        // the report is waited for, off this thread, before the log closes
        Task.Run(() => handleApplicationException(e.ExceptionObject)).Wait(2000);
        // Wait(2000) caps the report at two seconds, so a report that hangs cannot stop the log
        // from being flushed here.
        Log.CloseAndFlush();
    }

    /// <summary>
    /// Takes object because UnhandledExceptionEventArgs.ExceptionObject is not typed as Exception.
    /// </summary>
    private async Task handleApplicationException(object obj)
    {
        // Prevent error reporting issues
        try
        {
            // Null when the failure happened before or during the host build; no reporter exists
            // yet, so the exception is only logged.
            if (ErrorTraceService is null)
            {
                Log.Error("Exception on application!!! {Obj}", obj);
                return;
            }

            await ErrorTraceService.Report(obj, ErrorContexts.Application, silent: true);
        }
        catch (Exception ex)
        {
            // A failure while reporting is logged and swallowed, so the crash path itself cannot
            // throw.
            Log.Error(ex, "Error while handling application exception");
        }
    }

    private HostApplicationBuilder createApplicationBuilder()
    {
        var builder = Host.CreateApplicationBuilder();
        builder.Services.AddSerilog();
        builder.Services.AddHttpClient();
        builder.Services.AddPollyHttpClient();

        // Clearing the default sources drops environment variables, command-line arguments and
        // appsettings files, so only the embedded launcher.json feeds configuration.
        builder.Configuration.Sources.Clear();
        builder.Configuration.AddJsonEmbeddedResource(GetType(), "launcher.json");

        
        builder.Services.AddHostedService<WpfLauncherHostService>();

        addConfigBindings(builder);
        addServices(builder);
        addViews(builder);

        return builder;
    }
    
    private static void addConfigBindings(IHostApplicationBuilder builder)
    {
        // Each section is bound through its Name constant and checked with data annotations;
        // ValidateOnStart makes an invalid launcher.json fail when the host starts rather than on
        // first use.
        builder.Services.AddOptions<Configs.LauncherConfig>()
            .Bind(builder.Configuration.GetSection(Configs.LauncherConfig.Name))
            .ValidateDataAnnotations()
            .ValidateOnStart();
        builder.Services.AddOptions<Configs.LauncherPathConfig>()
            .Bind(builder.Configuration.GetSection(Configs.LauncherPathConfig.Name))
            .ValidateDataAnnotations()
            .ValidateOnStart();
        builder.Services.AddOptions<Configs.UpdaterConfig>()
            .Bind(builder.Configuration.GetSection(Configs.UpdaterConfig.Name))
            .ValidateDataAnnotations()
            .ValidateOnStart();
    }

    private static void addServices(IHostApplicationBuilder builder)
    {
        builder.Services.AddLauncherPathConfig();
        // Transient; the factory resolves the wrapper's dependencies each time Create is called.
        builder.Services.AddTransient<LauncherWrapperFactory>();
        builder.Services.AddFishSyncServers();
        builder.Services.AddGameInstances();
        builder.Services.AddInstanceMetadataServices();
        builder.Services.AddGamePatchers();
        builder.Services.AddGameLaunchers();
        builder.Services.AddAuthYouMinecraftLauncher();

        builder.Services.AddMinecraftSession();
        builder.Services.AddWebView2AuthenticationHandler();
        builder.Services.AddMsalCodeFlowAuthenticationHandler();
        builder.Services.AddMsalDeviceCodeAuthenticationHandler<WpfDialogDeviceCodeHandlerFactory>();

        builder.Services.AddTransient<ErrorReportInitializer>();
        // Singleton, so App and ErrorReportInitializer work on the same instance, and the Reporter
        // that ErrorReportInitializer sets is the one App's reports go through.
        builder.Services.AddSingleton<ErrorTraceService>();

        builder.Services.AddTransient<MetricSender>();

        builder.Services.AddWindowManager<WpfWindowManager>();
        builder.Services.AddJsonSettingService<UserSettings.UserSetting>();

        builder.Services.AddEmbeddedResource<App>();

        builder.Services.AddTransient<IMinecraftServerStatusClient, AlphabetMcStatusClient>();

        builder.Services.AddNaverCafe();

        builder.Services.AddAlphabetUpdater();
        builder.Services.AddSingleton<WpfUpdaterService>();
    }

    private static void addViews(IHostApplicationBuilder builder)
    {
        // Register the view locator
        builder.Services.AddTransient<ViewLocator>();

        // Register types that are used in multiple times
        builder.Services.AddTransient<LoginPage>();
        // Pages and dialogs are transient, so ViewLocator gets a new instance each time it
        // resolves one.
        builder.Services.AddTransient<MainPage>();
        builder.Services.AddTransient<LauncherPage>();

        // Page startup
        builder.Services.AddTransient<SimpleLauncherPage>();
        builder.Services.AddTransient<OverlayLauncherPage>();

        // Setting
        builder.Services.AddTransient<SettingDialog>();
        builder.Services.AddTransient<SettingAboutPage>();
        builder.Services.AddTransient<SettingAccountPage>();
        builder.Services.AddTransient<SettingGamePage>();
        builder.Services.AddTransient<SettingLauncherPage>();
    }
}
