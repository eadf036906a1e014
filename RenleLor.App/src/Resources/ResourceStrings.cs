// Stand-in for the app's hidden string table: each method returns the fixed token "resource." + its
// name in lower case, except the tray property names, which are the names TrayViewModel raises.
// The real values are not in this repository; see the README's Stand-ins section.
using RenleLor.Core.ViewModels;

namespace Resources;

internal static class ResourceStrings
{
    public static string SingleInstanceMutexName() => "resource.singleinstancemutexname";

    public static string TrayStatePropertyName() => nameof(TrayViewModel.GetTrayState);

    public static string TrayToolTipPropertyName() => nameof(TrayViewModel.GetTrayToolTip);

    public static string LocalizationFormat() => "resource.localizationformat";

    public static string ClearedSearchText() => "resource.clearedsearchtext";

    public static string DisconnectedTrayIconName() => "resource.disconnectedtrayiconname";

    public static string ConnectingTrayIconName() => "resource.connectingtrayiconname";

    public static string ConnectedTrayIconName() => "resource.connectedtrayiconname";

    public static string BrandingDirectoryName() => "resource.brandingdirectoryname";

    public static string TrayIconDirectoryName() => "resource.trayicondirectoryname";

    public static string TrayFallbackIconName() => "resource.trayfallbackiconname";
}
