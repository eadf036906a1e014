using Accounts;

namespace AppHelpers;

/// <summary>
/// A launcher that opens links in the user's browser; it is the core's navigator.
/// </summary>
internal interface UriLauncherBase : INavigator
{
    void OpenInBrowser(Uri url);

    void INavigator.Navigate(Uri uri) => OpenInBrowser(uri);
}
