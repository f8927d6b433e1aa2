using System.Diagnostics;

namespace MiveLia.Wpf.Utils;

/// <summary>
/// Opens addresses in the user's default browser.
/// </summary>
public static class SystemBrowserHelper
{
    public static void OpenBrowser(string url)
    {
        // The shell picks the registered handler of the address.
        Process.Start(new ProcessStartInfo(url) { UseShellExecute = true });
    }
}
