/*
 * Creates pages and dialogs from the service container and sets the properties each one needs
 * before returning it. Pages and dialogs are registered as transient in App, so each call returns
 * a new instance. The error report dialog is the exception: it is built directly with its report.
 */
using BelroNia.ErrorReporter;

using BelroNia.Game.Instance;
using BelroNia.UI.Wpf.Dialogs;
using BelroNia.UI.Wpf.Pages;
using Microsoft.Extensions.DependencyInjection;

namespace BelroNia.UI.Wpf;

public class ViewLocator
{
    private readonly IServiceProvider _serviceProvider;

    public ViewLocator(IServiceProvider serviceProvider)
    {
        _serviceProvider = serviceProvider;
    }

    public SimpleLauncherPage CreateSimpleLauncherPage()
    {
        return _serviceProvider.GetRequiredService<SimpleLauncherPage>();
    }

    public OverlayLauncherPage CreateOverlayLauncherPage()
    {
        return _serviceProvider.GetRequiredService<OverlayLauncherPage>();
    }

    public LauncherPage CreateLauncherPage()
    {
        return _serviceProvider.GetRequiredService<LauncherPage>();
    }

    public LoginPage CreateLoginPage(bool useSilentAuth = false)
    {
        var page = _serviceProvider.GetRequiredService<LoginPage>();
        // Set after resolution, since the container cannot supply this flag through the
        // constructor.
        page.UseSilentAuthentication = useSilentAuth;

        return page;
    }

    public MainPage CreateMainPage(GameInstance instance)
    {
        var page = _serviceProvider.GetRequiredService<MainPage>();
        page.Instance = instance;
        return page;
    }

    public SettingDialog CreateSettingDialog(GameInstance instance)
    {
        var page = _serviceProvider.GetRequiredService<SettingDialog>();
        page.Instance = instance;
        return page;
    }

    /// <summary>
    /// InitialPage names the page the dialog opens on; the other overload leaves it at its default.
    /// </summary>
    public SettingDialog CreateSettingDialog(string page, GameInstance instance)
    {
        var settingPage = _serviceProvider.GetRequiredService<SettingDialog>();
        settingPage.InitialPage = page;
        settingPage.Instance = instance;
        return settingPage;
    }

    public IDialog CreateErrorReportDialog(ErrorTraceReport report)
    {
        // Built directly with the report rather than resolved from the container.
        return new ErrorReportDialog(report);
    }
}
