/*
 * Opens a URL with the system's default handler, or a path in Windows Explorer; a null or empty
 * URL does nothing.
 */
using System.Diagnostics;

namespace BelroNia.Utils;

public static class ShellUtils
{
    public static void OpenUrl(string? url)
    {
        if (string.IsNullOrEmpty(url))
            return;
        Process.Start(new ProcessStartInfo(url) { UseShellExecute = true });
    }

    public static void OpenInExplorer(string path)
    {
        Process.Start("explorer.exe", $"\"{path}\"");
    }
}
