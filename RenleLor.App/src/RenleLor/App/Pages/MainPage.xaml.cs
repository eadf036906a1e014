/*
 * Drives the main page: it polls the shared view model's status once a second while the hosting
 * window is visible, sends the more-actions flyout items to view model commands or settings
 * sections, and exposes a column-width hook for page animation. OnLoaded subscribes to
 * XamlRoot.Changed and starts or stops the timer from host visibility, and OnUnloaded stops it and
 * unsubscribes. The connect button's focus handlers work together so keyboard focus survives the
 * button being disabled and re-enabled.
 */
using System;
using AppHelpers;
using RenleLor.Core.ViewModels;
using Microsoft.UI.Dispatching;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Input;
using Windows.UI.ViewManagement;

namespace RenleLor.App.Pages;

public sealed partial class MainPage : Page, IAnimatedPage
{
    /// <summary>
    /// Runs on the page's dispatcher queue every second; only UpdateRefreshTimer starts it, and it
    /// is stopped there and in OnUnloaded.
    /// </summary>
    private readonly DispatcherQueueTimer refreshTimer;
    /// <summary>
    /// Kept so that OnUnloaded removes the Changed handler from the same root it was added to.
    /// </summary>
    private XamlRoot? hostRoot;
    /// <summary>
    /// Holds whether the connect button had focus while it was enabled, so the value from before
    /// disabling is still there afterwards.
    /// </summary>
    private bool connectButtonHadFocus;
    private readonly MainViewModel viewModel;

    public MainPage()
    {
        // Set before InitializeComponent so ViewModel already returns the instance while the
        // markup is built.
        viewModel = App.GetShellViewModel().MainViewModel;
        InitializeComponent();

        refreshTimer = DispatcherQueue.CreateTimer();
        refreshTimer.Interval = TimeSpan.FromSeconds(1);
        refreshTimer.Tick += OnRefreshTimerTick;

        Loaded += OnLoaded;
        Unloaded += OnUnloaded;
    }

    public MainViewModel ViewModel
    {
        get
        {
            return viewModel;
        }
    }

    private bool ShouldAnimate(bool isConnecting)
    {
        return isConnecting && new UISettings().AnimationsEnabled;
    }

    public UIElement ContentBorder
    {
        get
        {
            return ContentHost;
        }
    }

    public void AnimateColumn(double width, bool isCollapsed)
    {
        GridLayout.SetColumnWidth(VpnControlsGrid, LocationSelectorColumn, width, isCollapsed);
    }

    /// <summary>
    /// The explicit interface member routes to the public AnimateColumn.
    /// </summary>
    void IAnimatedPage.ApplyColumnWidth(double width, bool isCollapsed) => AnimateColumn(width, isCollapsed);

    private void OnSecondaryActionClick(object sender, RoutedEventArgs e)
    {
        MoreActionsFlyout.Hide();
        ViewModel.RetryCommand.Execute(null);
    }

    private void OnSplitTunnelingClick(object sender, RoutedEventArgs e)
    {
        MoreActionsFlyout.Hide();
        App.GetShellViewModel().OpenSettings(SettingsSection.Split_Tunneling);
    }

    private void OnPrimaryActionClick(object sender, RoutedEventArgs e)
    {
        MoreActionsFlyout.Hide();
        ViewModel.NavigateCommand.Execute(null);
    }

    private void OnHelpCenterClick(object sender, RoutedEventArgs e)
    {
        MoreActionsFlyout.Hide();
        App.GetShellViewModel().OpenSettings(SettingsSection.Help_Center);
    }

    private void OnLoaded(object sender, RoutedEventArgs e)
    {
        hostRoot = XamlRoot;
        if (hostRoot is not null)
            hostRoot.Changed += OnXamlRootChanged;
        UpdateRefreshTimer();
    }

    private void OnUnloaded(object sender, RoutedEventArgs e)
    {
        // Stopped so RefreshStatus is no longer called after the page leaves the tree.
        refreshTimer.Stop();
        if (hostRoot is not null)
        {
            hostRoot.Changed -= OnXamlRootChanged;
            hostRoot = null;
        }
    }

    private void OnXamlRootChanged(XamlRoot sender, XamlRootChangedEventArgs args)
    {
        UpdateRefreshTimer();
    }

    private void UpdateRefreshTimer()
    {
        // Refreshes at once when the host becomes visible instead of waiting up to a second for
        // the first tick; a null root or a hidden host stops polling.
        if (hostRoot is { IsHostVisible: true })
        {
            ViewModel.RefreshStatus();
            refreshTimer.Start();
            return;
        }
        refreshTimer.Stop();
    }

    private void OnRefreshTimerTick(DispatcherQueueTimer sender, object args)
    {
        ViewModel.RefreshStatus();
    }

    private void OnConnectButtonFocusChanged(object sender, RoutedEventArgs e)
    {
        // Skipped while the button is disabled, because losing focus then would otherwise clear
        // the flag before OnConnectButtonIsEnabledChanged reads it.
        if (ConnectButton.IsEnabled)
            connectButtonHadFocus = ConnectButton.FocusState != FocusState.Unfocused;
    }

    /// <summary>
    /// When the button disables while focused, focus moves to the status headline so keyboard users
    /// keep a usable target; when it re-enables, focus returns only if it is still parked on the
    /// headline, and otherwise the flag is cleared.
    /// </summary>
    private void OnConnectButtonIsEnabledChanged(object sender, DependencyPropertyChangedEventArgs e)
    {
        if (ConnectButton.IsEnabled)
        {
            if (connectButtonHadFocus && FocusManager.GetFocusedElement(XamlRoot) == StatusHeadlineText)
                ConnectButton.Focus(FocusState.Programmatic);
            else
                connectButtonHadFocus = false;
            return;
        }
        if (connectButtonHadFocus)
        {
            // The headline is focusable only for this handoff; OnStatusHeadlineLostFocus takes it
            // out of the tab order again.
            StatusHeadlineText.IsTabStop = true;
            StatusHeadlineText.Focus(FocusState.Programmatic);
        }
    }

    private void OnStatusHeadlineLostFocus(object sender, RoutedEventArgs e)
    {
        StatusHeadlineText.IsTabStop = false;
    }
}
