/*
 * Opens HTTPS URLs through the shell on a background task, so the caller does not wait for the
 * launch, and ignores any failure during that launch.
 */
using System;
using System.Diagnostics;
using System.Threading.Tasks;

namespace AppHelpers;

internal sealed class BrowserLauncher : UriLauncherBase
{
    public void OpenInBrowser(Uri url)
    {
        ArgumentNullException.ThrowIfNull(url);

        // Any other scheme, including plain http, is ignored without error.
        if (url.Scheme != Uri.UriSchemeHttps)
        {
            return;
        }

        var normalized = url.AbsoluteUri;
        _ = Task.Run(() =>
        {
            try
            {
                var startInfo = new ProcessStartInfo(normalized)
                {
                    UseShellExecute = true
                };
                // Disposing releases only the Process object; the launched browser keeps running.
                using var process = Process.Start(startInfo);
            }
            catch
            {
            }
        });
    }
}
