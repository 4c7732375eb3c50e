/*
 * Detects whether the WebView2 runtime is installed by reading a version value from the
 * machine-wide registry, and exposes a download link for it. The registry path is chosen by
 * operating-system bitness, and any read error counts as not installed.
 */
using System;

namespace BelroNia.UI.Wpf
{
    public class WebView2Install
    {
        private const string Reg64Path = @"HKEY_LOCAL_MACHINE\SOFTWARE\WOW6432Node\Microsoft\EdgeUpdate\Clients\{F3017226-FE2A-4295-8BDF-00C3A9A7E4C5}";
        private const string Reg32Path = @"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\EdgeUpdate\Clients\{F3017226-FE2A-4295-8BDF-00C3A9A7E4C5}";
        private const string RegName = "pv";

        public static readonly string DownloadLink = "https://go.microsoft.com/fwlink/p/?LinkId=2124703";

        /// <summary>
        /// Returns true only when the "pv" value exists. Registry.GetValue gives null both for a
        /// missing key and for a missing value, since null is the default passed here, so either
        /// case yields false.
        /// </summary>
        public static bool CheckWebView2Install()
        {
            try
            {
                object? value = null;
                if (Environment.Is64BitOperatingSystem)
                {
                    value = Microsoft.Win32.Registry.GetValue(Reg64Path, RegName, null);
                }
                else
                {
                    value = Microsoft.Win32.Registry.GetValue(Reg32Path, RegName, null);
                }
                return value != null;
            }
            catch
            {
                return false;
            }
        }
    }
}
