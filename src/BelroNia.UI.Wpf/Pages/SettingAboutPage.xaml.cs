/*
 * Shows the launcher name and version from the bound LauncherConfig, filling the page once in the
 * constructor.
 */
using BelroNia.Configs;
using Microsoft.Extensions.Options;
using System.Windows.Controls;

namespace BelroNia.UI.Wpf.Pages
{
    public partial class SettingAboutPage : UserControl, IPage
    {
        public SettingAboutPage(IOptions<LauncherConfig> config)
        {
            // Runs first because it creates the named text blocks that the next lines fill.
            InitializeComponent();

            tbLauncherName.Text = config.Value.LauncherName;
            tbLauncherVersion.Text = "버전 " + config.Value.LauncherVersion;
        }

        public IWindow? Window { get; set; }
    }
}
