/*
 * Declares the view-model enums for error actions, list and purchase states, notices, settings
 * sections, tray items and tunnel commands.
 */
namespace RenleLor.Core.ViewModels
{
    public enum ErrorAction
    {
        None,
        RetryConnect,
        RetryDisconnect,
        ChooseLocation,
        RetryAccount,
        OpenConnectionSettings
    }

    /// <summary>
    /// Has three states; a ListState left unset is Loading.
    /// </summary>
    public enum ListState { Loading, List, Error }

    public enum NoticeKind
    {
        None,
        Connected,
        Disconnected,
        Lost
    }

    public enum PurchaseState
    {
        Loading,
        List,
        Empty,
        Error,
        NeedsUpdate
    }

    /// <summary>
    /// Member names keep their underscores, so Enum.ToString returns Split_Tunneling exactly as
    /// written.
    /// </summary>
    public enum SettingsSection
    {
        General,
        Connection,
        Account,
        Appearance,
        About,
        Split_Tunneling,
        Help_Center
    }

    /// <summary>
    /// None has value zero, so a TrayAction left unset means no action.
    /// </summary>
    public enum TrayAction
    {
        None,
        Connect,
        Disconnect,
        Cancel,
        ConnectLine,
        AllLocations,
        Open,
        Settings,
        Exit,
    }

    public enum TrayIconState
    {
        Disconnected,
        Connecting,
        Connected,
    }

    public enum TrayItemKind
    {
        Status,
        Command,
        Separator,
        Submenu,
    }

    /// <summary>
    /// None, value zero, is the default and is kept distinct from Connect and Disconnect.
    /// </summary>
    public enum TunnelCommand
    {
        None,
        Connect,
        Disconnect,
    }
}
