using AppHelpers;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Input;
using RenleLor.Core.Storage;
using RenleLor.Core.ViewModels;
using Windows.ApplicationModel.DataTransfer;
using OptionLists = global::App.Serialization.OptionLists;
using ProtocolSettings = global::Accounts.ProtocolSettings;

namespace RenleLor.App.Pages;

/// <summary>
/// The settings in one scrolling page: general, appearance, connection (with the custom server),
/// account and about. Opening it for a section brings that section into view.
/// </summary>
public sealed partial class SettingsPage : Page
{
    public SettingsPage()
    {
        InitializeComponent();
        Loaded += OnLoaded;
        // Scrolls again whenever the shell's section changes, including while this page is already
        // on screen.
        Shell.PropertyChanged += (_, e) =>
        {
            if (e.PropertyName == nameof(ShellViewModel.Section))
                ShowSection();
        };
    }

    public ShellViewModel Shell => App.GetShellViewModel();

    public SettingsViewModel ViewModel => Shell.Settings;

    public IReadOnlyList<string> Modes => OptionLists.Modes;

    public IReadOnlyList<string> TunnelModes => ProtocolSettings.TunnelModes;

    public IReadOnlyList<string> Regions => OptionLists.Regions;

    public IReadOnlyList<string> DnsProviders => OptionLists.DnsProviders;

    public IReadOnlyList<string> Proxies => OptionLists.Proxies;

    public IReadOnlyList<string> Protocols => ProtocolSettings.Protocols;

    /// <summary>
    /// The names come in the enum's declaration order.
    /// </summary>
    public IReadOnlyList<string> Themes => Enum.GetNames<WindowTheme>();

    public string Version => App.GetAppVersion();

    private async void OnLoaded(object sender, RoutedEventArgs e)
    {
        ViewModel.RefreshLaunchAtStartup();
        // Also runs on load, so a section chosen before the page opened is brought into view.
        ShowSection();
        // Awaited after scrolling, so the scroll does not wait for the account to load.
        await ViewModel.LoadAccountAsync();
    }

    private void ShowSection()
    {
        // Split_Tunneling targets the tunnel mode row rather than a whole section. Help_Center
        // shares the About section, and any other value falls back to General.
        FrameworkElement target = Shell.Section switch
        {
            SettingsSection.Connection => ConnectionSection,
            SettingsSection.Split_Tunneling => TunnelModeRow,
            SettingsSection.Account => AccountSection,
            SettingsSection.Appearance => AppearanceSection,
            SettingsSection.About or SettingsSection.Help_Center => AboutSection,
            _ => GeneralSection,
        };
        target.StartBringIntoView();
    }

    private void Segments_SelectionChanged(object sender, SelectionChangedEventArgs e) => KeyboardSelection.RestoreEmptiedSelection(sender, e);

    private void Segments_KeyDown(object sender, KeyRoutedEventArgs e) => KeyboardSelection.HandleArrowKeys(sender, e);

    /// <summary>The guest code is copied and taken off the clipboard again after a while.</summary>
    private void CopyGuestCode_Click(object sender, RoutedEventArgs e)
    {
        string code = ViewModel.GetGuestSessionCode();
        var package = new DataPackage();
        package.SetText(code);
        Clipboard.SetContent(package);
        // Receives the same text that was copied, and only once it is on the clipboard.
        ClipboardClearer.ScheduleClear(code);
    }
}
