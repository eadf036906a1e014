/*
 * Code-behind for a page with two lists: location groups and search results, chosen by a selector
 * bar. The search box's before-change and after-change handlers save each list's scroll offset
 * when a query starts, then reset to the top while a query is present and return to the saved
 * offsets once it is cleared. Offsets are applied later on the dispatcher, and only the newest
 * request runs. The Down key and the focus helpers move keyboard focus from the search box into
 * the first result or location and scroll that item into view.
 */
using System.Windows.Input;
using AppHelpers;
using RenleLor.App.Controls;
using RenleLor.Core;
using RenleLor.Core.ViewModels;
using Microsoft.UI;
using Microsoft.UI.Input;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Markup;
using Microsoft.UI.Xaml.Media;
using Windows.System;
using System.Collections.Generic;

namespace RenleLor.App.Pages
{
    public sealed partial class LocationsPage : Page, IAnimatedPage, ISearchHost
    {
        private readonly LocationsViewModel _vm = App.GetShellViewModel().Locations;
        /// <summary>
        /// True while an input method is composing text. The Down key and Escape-style clearing are
        /// left to the composition window during that time.
        /// </summary>
        private bool _isSearchComposing;
        /// <summary>
        /// Despite its name, this holds whether the latest text had non-whitespace content, as set
        /// in SearchBox_BeforeTextChanging.
        /// </summary>
        private bool _wasSearchEmpty;
        private double _scrollOffset;
        private double _searchScrollOffset;
        /// <summary>
        /// Offsets waiting to be applied. Each stays set until its list has items, so a later tab
        /// switch can still apply it.
        /// </summary>
        private double? _pendingScrollOffset;
        private double? _pendingSearchScrollOffset;
        /// <summary>
        /// Each restore request increments this counter. A queued restore runs only if no newer
        /// request followed it.
        /// </summary>
        private int _restoreScrollGeneration;

        public LocationsPage()
        {
            this.InitializeComponent();
        }

        public LocationsViewModel ViewModel => _vm;

        public static string Localize(string key) =>
            Localizer.Instance.Format(global::Resources.ResourceStrings.LocalizationFormat(), new object[] { key });

        /// <summary>
        /// The mapping is inverted: true gives Collapsed and false gives Visible.
        /// </summary>
        public static Visibility ToVisibility(bool value) => value
            ? Visibility.Collapsed
            : Visibility.Visible;

        public UIElement EmptyState => EmptyStateHost;

        public void ResizeSideColumn(double width, bool isCollapsed)
        {
            GridLayout.SetColumnWidth(RootGrid, ListAreaColumn, width, isCollapsed);
        }

        void IAnimatedPage.ApplyColumnWidth(double width, bool isCollapsed) => ResizeSideColumn(width, isCollapsed);

        private void View_SearchModeChanged(Microsoft.UI.Xaml.Controls.SelectorBar sender, Microsoft.UI.Xaml.Controls.SelectorBarSelectionChangedEventArgs e)
        {
            if (sender.SelectedItem != null)
            {
                // Index 1 is the search-results tab and 0 is the locations tab.
                _vm.SetSelectedTab(sender.SelectedItem == SearchModeTab ? 1 : 0);
                // A restore skipped because a list was empty is retried here, once the tab change
                // may have filled it.
                if (IsLoaded && (_pendingScrollOffset.HasValue || _pendingSearchScrollOffset.HasValue))
                    RestoreListScroll();
            }
        }

        private void SearchBox_CtrlFAccelerator(KeyboardAccelerator sender, KeyboardAcceleratorInvokedEventArgs args)
        {
            SearchBox.Focus(FocusState.Keyboard);
            // Selecting everything lets the next keystrokes replace the whole query.
            SearchBox.SelectAll();
            args.Handled = true;
        }

        private void SearchBox_TextCompositionStarted(TextBox sender, TextCompositionStartedEventArgs args) => _isSearchComposing = true;

        private void SearchBox_TextCompositionEnded(TextBox sender, TextCompositionEndedEventArgs args) => _isSearchComposing = false;

        private void SearchBox_FocusChanged(object sender, RoutedEventArgs e) => UpdateSearchPlaceholderVisibility();

        private void UpdateSearchPlaceholderVisibility()
        {
            SearchPlaceholderText.Visibility = SearchBox.FocusState == FocusState.Unfocused &&
                                              SearchBox.Text.Length == 0
                ? Visibility.Visible
                : Visibility.Collapsed;
        }

        private void SearchBox_BeforeTextChanging(TextBox sender, TextBoxBeforeTextChangingEventArgs args)
        {
            var willHaveQuery = !string.IsNullOrWhiteSpace(args.NewText);
            // Offsets are saved only on the step from blank to non-blank text. A pending offset
            // wins over the live one, because the view may not have scrolled to it yet.
            if (IsLoaded && !_wasSearchEmpty && willHaveQuery)
            {
                _scrollOffset = _pendingScrollOffset ?? _scrollArea.VerticalOffset;
                _searchScrollOffset = _pendingSearchScrollOffset ?? _searchScrollArea.VerticalOffset;
            }

            _wasSearchEmpty = willHaveQuery;
        }

        private void SearchBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (!IsLoaded)
                return;

            UpdateSearchPlaceholderVisibility();
            // While a query is present, both lists start at the top. Once it is cleared, they
            // return to the offsets saved before the query began.
            _pendingScrollOffset = _wasSearchEmpty ? 0 : _scrollOffset;
            _pendingSearchScrollOffset = _wasSearchEmpty ? 0 : _searchScrollOffset;
            RestoreListScroll();
        }

        private void RestoreListScroll()
        {
            // If someone types "ab" quickly, two restores are queued. The first sees generation 1,
            // which is no longer current at 2, so it returns and only the second applies.
            var generation = ++_restoreScrollGeneration;
            _ = DispatcherQueue.TryEnqueue(() =>
            {
                if (generation != _restoreScrollGeneration || !IsLoaded)
                    return;

                // Forcing layout first lets the new items exist, so the offset is not clamped
                // against the old content height.
                UpdateLayout();
                if (_vm.HasCountries && _pendingScrollOffset is { } verticalOffset)
                {
                    _ = _scrollArea.ChangeView(null, verticalOffset, null, disableAnimation: true);
                    _pendingScrollOffset = null;
                }

                if (_vm.HasServers && _pendingSearchScrollOffset is { } searchVerticalOffset)
                {
                    _ = _searchScrollArea.ChangeView(null, searchVerticalOffset, null, disableAnimation: true);
                    _pendingSearchScrollOffset = null;
                }
            });
        }

        private void SearchBox_PreviewKeyDown(object sender, KeyRoutedEventArgs e)
        {
            // During composition, Down belongs to the candidate list, so it is not taken.
            if (e.Key != VirtualKey.Down || _isSearchComposing)
                return;

            // The key is marked handled only when focus actually moved, so the text box otherwise
            // keeps its default Down behaviour.
            e.Handled = FocusSearchResultOrVpnLocation();
        }

        private bool FocusSearchResultOrVpnLocation()
        {
            if (_vm.HasServers)
                return FocusFirstFocusableAndScrollToTop(SearchResults, 0, SearchResults);

            if (!_vm.HasCountries)
                return false;

            var group = GetVisibleItemContainer<Expander>(LocationGroups, 0);
            if (group == null)
                return false;

            // With a query active and the first group expanded, focus goes to that group's first
            // location. Otherwise it goes to the group's first focusable element.
            if (group.IsExpanded && _wasSearchEmpty && GetLocationsTarget(group) is { } locations)
                return FocusFirstFocusableAndScrollToTop(locations, 0, group);

            return FocusManager.FindFirstFocusableElement(group) is Control control
                && control.Focus(FocusState.Keyboard);
        }

        private void ClearSearch_ButtonClick(object sender, RoutedEventArgs e)
        {
            _vm.SearchText = global::Resources.ResourceStrings.ClearedSearchText();
            // Focus returns to the box so the user can type a new query at once.
            _ = SearchBox.Focus(FocusState.Keyboard);
        }

        /// <summary>
        /// A country's info or "more locations" button carries the country code in its Tag: the
        /// search is cleared and that country opens in the list.
        /// </summary>
        private void LocationInfo_Click(object sender, RoutedEventArgs e)
        {
            if (sender is FrameworkElement { Tag: string countryCode })
                _vm.SelectCountry(countryCode);
        }

        /// <summary>The group of the chosen location is brought into view when it appears.</summary>
        private void GroupExpander_Loaded(object sender, RoutedEventArgs e)
        {
            if (sender is Expander { DataContext: Accounts.ServerGroup group } expander && group.GetCountryCode() == App.GetShellViewModel().Session.State.SelectedEntry?.Name)
                expander.StartBringIntoView();
        }

        /// <summary>The shortcut opens the country of the chosen location.</summary>
        private void ShortcutButton_Click(object sender, RoutedEventArgs e)
        {
            _vm.GetSelectedCountry();
        }

        private void ShowLocations_ButtonClick(object sender, RoutedEventArgs e)
        {
            ViewSelector.SelectedItem = LocationsTab;
            _ = LocationsTab.Focus(FocusState.Keyboard);
        }

        private static ItemsControl? GetLocationsTarget(Expander groupExpander)
        {
            // The expander's content must be a StackPanel whose first child is the locations list.
            return groupExpander.Content is not StackPanel content
                ? null
                : content.Children[0] as ItemsControl;
        }

        /// <summary>
        /// Walks the visual tree depth-first, yielding each child before that child's descendants.
        /// </summary>
        private static IEnumerable<DependencyObject> GetVisualChildren(DependencyObject parent)
        {
            var childCount = VisualTreeHelper.GetChildrenCount(parent);
            for (var i = 0; i < childCount; i++)
            {
                var child = VisualTreeHelper.GetChild(parent, i);
                yield return child;
                foreach (var descendant in GetVisualChildren(child))
                    yield return descendant;
            }
        }

        public bool TryClearSearch()
        {
            // Clearing only happens while the box has focus, holds text, and no composition is in
            // progress. The return value reports whether anything was cleared.
            if (SearchBox.FocusState != FocusState.Unfocused && SearchBox.Text.Length > 0 && !_isSearchComposing)
            {
                _vm.SearchText = global::Resources.ResourceStrings.ClearedSearchText();
                return true;
            }

            return false;
        }

        private static T? GetVisibleItemContainer<T>(ItemsControl itemsControl, int index) where T : FrameworkElement
        {
            // Layout is updated so the container at the index is realized. A null result means it
            // is not realized or has no visual child.
            itemsControl.UpdateLayout();
            var container = itemsControl.ContainerFromIndex(index);
            return container == null || VisualTreeHelper.GetChildrenCount(container) <= 0
                ? null
                : VisualTreeHelper.GetChild(container, 0) as T;
        }

        private static bool FocusFirstFocusableAndScrollToTop(
            ItemsControl itemsControl,
            int index,
            FrameworkElement scrollContainer)
        {
            var container = GetVisibleItemContainer<FrameworkElement>(itemsControl, index);
            // The target is the container itself if it is a Button, otherwise the first focusable
            // Button inside it.
            var firstItemFocusTarget = container as Button
                ?? (container == null ? null : FocusManager.FindFirstFocusableElement(container) as Button);
            if (firstItemFocusTarget == null)
                return false;

            var elementY = 0d;
            UIElement item = firstItemFocusTarget;
            // Each ActualOffset is relative to its parent, so summing offsets up to
            // scrollContainer gives the item's Y within it. For example, a button 8 below its
            // container, which sits 40 into the list, gives 48. If scrollContainer is not an
            // ancestor, the walk runs to the tree root.
            while (!ReferenceEquals(item, scrollContainer) && VisualTreeHelper.GetParent(item) is UIElement parent)
            {
                elementY += item.ActualOffset.Y;
                item = parent;
            }

            var didFocus = firstItemFocusTarget.Focus(FocusState.Keyboard);
            // The item's rectangle is placed 40% of the way down the viewport, without animation.
            // The focus result is returned even though this scroll is always requested.
            scrollContainer.StartBringIntoView(
                new BringIntoViewOptions
                {
                    TargetRect = new(0, elementY, scrollContainer.ActualWidth, firstItemFocusTarget.ActualHeight),
                    VerticalAlignmentRatio = 0.4,
                    AnimationDesired = false
                });
            return didFocus;
        }
    }
}
