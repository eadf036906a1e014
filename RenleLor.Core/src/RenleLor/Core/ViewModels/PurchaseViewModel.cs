/*
 * Drives a purchase screen: it loads the account's product catalog, turns entries into localized
 * offers and tracks which one is selected. LoadAsync and Reset bump an epoch counter. An awaited
 * catalog result is applied only if both the epoch and the auth profile reference are unchanged,
 * so stale loads are dropped. Purchase and Restore navigate away and set a pending flag. An
 * external caller then invokes RetryPendingPurchase, which refreshes the session at most once per
 * RetryInterval until a refresh succeeds. Auth property changes are forwarded as change
 * notifications for the subscription-derived properties.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Threading.Tasks;
using Accounts;
using App.Metadata;
using App.Models;
using App.Serialization;
using Caching;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using RenleLor.Core.Ipc;

namespace RenleLor.Core.ViewModels;

public sealed class PurchaseViewModel : ObservableObject
{
    public static readonly TimeSpan RetryInterval = TimeSpan.FromSeconds(30);

    private readonly FeatureAccess ipc;
    private readonly SessionViewModel auth;
    private readonly ILocalizer localizer;
    private readonly INavigator navigator;
    private readonly ILease lease;
    private PurchaseState state;
    private string? errorText;
    private IReadOnlyList<Offer> items = Array.Empty<Offer>();
    /// <summary>
    /// -1 means no selection; SetItems forces it back to -1 whenever the list is replaced.
    /// </summary>
    private int selectedIndex = -1;
    private string payUrl = StringResources.CachedString23();
    /// <summary>
    /// The profile object that payUrl belongs to; Purchase builds a payment link only while
    /// auth.Profile is this same reference.
    /// </summary>
    private AccountInfo? catalogProfile;
    /// <summary>
    /// Generation counter; each load captures the value it produced and discards its result if the
    /// counter has moved on.
    /// </summary>
    private int epoch;
    private bool isRefreshing;
    private bool purchasePending;
    private DateTimeOffset? lastRenewalAt;
    /// <summary>
    /// Starts completed so the first RetryPendingPurchase call is not blocked waiting for an
    /// earlier renewal.
    /// </summary>
    private Task renewTask = Task.CompletedTask;

    public PurchaseViewModel(FeatureAccess ipc, SessionViewModel auth, ILocalizer localizer, INavigator navigator, ILease lease)
    {
        this.ipc = ipc;
        this.auth = auth;
        this.localizer = localizer;
        this.navigator = navigator;
        this.lease = lease;
        LoadCommand = new AsyncRelayCommand(LoadAsync);
        PurchaseCommand = new RelayCommand(Purchase, () => CanPurchase);
        RestoreCommand = new RelayCommand(Restore);
        OpenStatusCommand = new RelayCommand(() => navigator.Navigate(ServiceEndpoints.StatusEndpoint));
        OpenAccountCommand = new RelayCommand(() => navigator.Navigate(ServiceEndpoints.AccountEndpoint));
        auth.PropertyChanged += OnAuthPropertyChanged;
    }

    public PurchaseState State => state;
    public bool IsLoading => state == PurchaseState.Loading;
    public bool IsListShown => state == PurchaseState.List;
    public bool IsEmpty => state == PurchaseState.Empty;
    public bool HasError => state == PurchaseState.Error;
    public bool NeedsUpdate => state == PurchaseState.NeedsUpdate;
    public bool ShowsMessage => state is PurchaseState.Empty or PurchaseState.Error or PurchaseState.NeedsUpdate;
    public string? StatusMessage => errorText;

    public IReadOnlyList<Offer> Items => items;
    public int SelectedIndex
    {
        get => selectedIndex;
        set
        {
            // Out-of-range values keep the current selection unless the list is empty. For
            // example, with 3 items, setting 5 or -1 leaves the index unchanged, while with 0
            // items any value becomes -1.
            int normalized = value >= 0 && value < items.Count ? value : items.Count == 0 ? -1 : selectedIndex;
            if (SetProperty(ref selectedIndex, normalized, StringResources.CachedString207()))
            {
                OnPropertyChanged(StringResources.CachedString208());
                OnPropertyChanged(StringResources.CachedString209());
                OnPropertyChanged(StringResources.CachedString210());
                PurchaseCommand.NotifyCanExecuteChanged();
            }
        }
    }

    public Offer? SelectedItem => selectedIndex >= 0 && selectedIndex < items.Count ? items[selectedIndex] : null;

    public string SelectedItemTitle
    {
        get
        {
            Offer? picked = SelectedItem;
            if (picked is null) return StringResources.CachedString23();
            return localizer.Format(StringResources.CachedString211(), new object[] { picked.GetPeriodText });
        }
    }

    public bool CanPurchase => state == PurchaseState.List && SelectedItem is not null;

    public string ActionLabel => LocalizerExtensions.Localize(localizer, IsSubscriptionActive ? StringResources.CachedString213() : StringResources.CachedString212());

    /// <summary>
    /// Validity is judged against lease.Now rather than the system clock.
    /// </summary>
    public bool IsSubscriptionActive => TokenValidator.IsValid(auth.SessionInfo, lease.Now);

    public string SubscriptionStatusText
    {
        get
        {
            if (auth.SessionInfo is not null)
                return LocalizerExtensions.Localize(localizer, IsSubscriptionActive ? StringResources.CachedString128() : StringResources.CachedString127());
            return StringResources.CachedString23();
        }
    }

    public bool HasSubscription => auth.SessionInfo is not null;

    public string ExpiryDateText
    {
        get
        {
            // 253402300799 is the largest value DateTimeOffset.FromUnixTimeSeconds accepts, and
            // larger values would throw, so they yield the blank text instead.
            if (!IsSubscriptionActive || auth.SessionInfo.ExpiresAt > 253402300799L) return StringResources.CachedString23();
            DateTimeOffset expiry = DateTimeOffset.FromUnixTimeSeconds(auth.SessionInfo.ExpiresAt).ToLocalTime();
            return localizer.Format(StringResources.CachedString214(), new object[]
            {
                expiry.ToString(StringResources.CachedString215(), MainViewModel.GetCultureOrInvariant(localizer.Label))
            });
        }
    }

    public bool HasExpiryDate => ExpiryDateText.Length > 0;

    public bool IsRefreshing
    {
        get => isRefreshing;
        private set => SetProperty(ref isRefreshing, value, StringResources.CachedString216());
    }

    public bool IsPurchasePending => purchasePending;
    public Task RefreshTask => renewTask;
    public IAsyncRelayCommand LoadCommand { get; }
    public IRelayCommand PurchaseCommand { get; }
    public IRelayCommand RestoreCommand { get; }
    public IRelayCommand OpenStatusCommand { get; }
    public IRelayCommand OpenAccountCommand { get; }
    public IVisitor DisplayMode { get; set; } = NoOpCommandHandler.Instance;

    public async Task LoadAsync()
    {
        // The generation is captured before any await so later completions can tell whether a
        // newer load or a Reset has happened.
        int generation = ++epoch;
        AccountInfo? profile = auth.Profile;
        // Clearing the previous results before awaiting makes the view show an empty loading state
        // instead of the old list.
        payUrl = StringResources.CachedString23();
        catalogProfile = null;
        SetItems(Array.Empty<Offer>());
        SetState(PurchaseState.Loading, null);
        RefreshToken();
        if (profile is null)
        {
            ShowError(StringResources.CachedString241());
            return;
        }

        Catalog catalog;
        try
        {
            catalog = await ipc.GetCatalogAsync(profile.Credentials, CultureCatalog.NormalizeChineseVariant(localizer.Label), default);
        }
        catch (IpcException ex)
        {
            // Failures from a superseded load or from a different profile are ignored so they do
            // not overwrite newer state.
            if (EpochActive(generation, profile))
            {
                // This one code selects the NeedsUpdate state, which has no message; other codes
                // become a localized error.
                if (ex.Code == StringResources.CachedString654()) SetState(PurchaseState.NeedsUpdate, null);
                else ShowError(ex.Code);
            }
            return;
        }
        catch (Exception)
        {
            if (EpochActive(generation, profile)) ShowError(StringResources.CachedString637());
            return;
        }

        if (!EpochActive(generation, profile)) return;

        CultureInfo culture = MainViewModel.GetCultureOrInvariant(localizer.Label);
        // Entries are deduplicated by id with ordinal comparison, and the first occurrence wins;
        // ids A, B, A give two offers, A and B.
        HashSet<string> seen = new HashSet<string>(StringComparer.Ordinal);
        List<Offer> loaded = new List<Offer>();
        foreach (CatalogEntry entry in catalog.Products)
        {
            if (seen.Add(entry.Id))
                loaded.Add(CreateOffer(entry, culture));
        }
        payUrl = catalog.PurchaseUrl;
        catalogProfile = profile;
        SetItems(loaded);
        if (loaded.Count == 0)
        {
            SetState(PurchaseState.Empty, null);
            return;
        }
        // The first offer marked popular is preselected, otherwise the first offer. State becomes
        // List before the selection is set, so CanPurchase is already true when the selection
        // notifies PurchaseCommand.
        int current = loaded.FindIndex(offer => offer.IsPopular);
        SetState(PurchaseState.List, null);
        SelectedIndex = current >= 0 ? current : 0;
    }

    public void RetryPendingPurchase()
    {
        // Does nothing unless a purchase is pending and no renewal is still running.
        if (!purchasePending || !renewTask.IsCompleted) return;
        AccountInfo? profile = auth.Profile;
        // Without a profile there is nothing to renew, so the pending flag is dropped; an IPC
        // client that is not ready keeps the flag for a later call.
        if (profile is null) { purchasePending = false; return; }
        if (ipc.State != ClientState.Ready) return;
        DateTimeOffset now = lease.Now;
        // Attempts are throttled to one per RetryInterval (30 s), measured against the time that
        // lease.Now reports.
        if (lastRenewalAt is { } last && now - last < RetryInterval) return;
        // The flag is cleared before the renewal starts, and RenewSessionAsync sets it again if
        // the attempt fails.
        purchasePending = false;
        lastRenewalAt = now;
        renewTask = RenewSessionAsync(profile);
    }

    public void Reset()
    {
        // Bumping the epoch makes any in-flight LoadAsync discard its result.
        epoch++;
        purchasePending = false;
        lastRenewalAt = null;
        IsRefreshing = false;
        payUrl = StringResources.CachedString23();
        catalogProfile = null;
        SetItems(Array.Empty<Offer>());
        SetState(PurchaseState.Loading, null);
    }

    private async Task RenewSessionAsync(AccountInfo profile)
    {
        try
        {
            SessionInfo renewed = await ipc.RefreshSessionAsync(profile.Credentials, default);
            // The profile may have changed during the await, and a renewal for an old profile must
            // not replace the current session.
            if (ReferenceEquals(auth.Profile, profile))
                auth.SessionInfo = renewed;
        }
        catch (IpcException ex)
        {
            // IPC failures keep the purchase pending for another retry, except for the code from
            // CachedString241 or a profile that has since changed.
            purchasePending = ex.Code != StringResources.CachedString241() && ReferenceEquals(auth.Profile, profile);
        }
        catch (Exception)
        {
            purchasePending = ReferenceEquals(auth.Profile, profile);
        }
    }

    private Offer CreateOffer(CatalogEntry entry, CultureInfo culture)
    {
        string duration = FormatDuration(entry.Duration, entry.DurationUnit, culture);
        string price = LocationException.FormatPrice(entry.PriceMinor, entry.Currency, culture);
        // The old price is shown only when it is strictly higher than the current price.
        string? oldPrice = entry.OriginalPriceMinor > entry.PriceMinor ? LocationException.FormatPrice(entry.OriginalPriceMinor, entry.Currency, culture) : null;
        long? discount = LocationException.DiscountPercent(entry.PriceMinor, entry.OriginalPriceMinor);
        string? discountText = discount is { } percent
            ? localizer.Format(StringResources.CachedString217(), new object[] { percent.ToString(culture) })
            : null;
        // Per-unit pricing applies only to one duration unit with a count above 1. It divides the
        // minor-unit price by the count, so a price of 1200 over 12 units gives 100 per unit.
        string? perUnitText = entry.DurationUnit == StringResources.CachedString218() && entry.Duration > 1
            ? localizer.Format(StringResources.CachedString219(), new object[]
            {
                LocationException.FormatPrice(LocationException.DivideRounded(entry.PriceMinor, entry.Duration), entry.Currency, culture)
            })
            : null;
        // The name is trimmed before display.
        return new Offer(entry.Id, entry.Name.Trim(), price, StringResources.CachedString23(), oldPrice, discountText, perUnitText, duration, entry.IsHot);
    }

    /// <summary>
    /// Two unit strings select their own key pairs, and any other unit falls back to the third
    /// pair. A count of 1 uses the singular key with no number, and every other count, including 0,
    /// formats the plural key with the count.
    /// </summary>
    internal string FormatDuration(int count, string unit, CultureInfo culture)
    {
        (string singularKey, string pluralKey) = unit == StringResources.CachedString220()
            ? (StringResources.CachedString222(), StringResources.CachedString223())
            : unit == StringResources.CachedString221()
                ? (StringResources.CachedString224(), StringResources.CachedString225())
                : (StringResources.CachedString226(), StringResources.CachedString227());
        if (count != 1)
            return localizer.Format(pluralKey, new object[] { count.ToString(culture) });
        return LocalizerExtensions.Localize(localizer, singularKey);
    }

    private void Purchase()
    {
        if (!CanPurchase || SelectedItem is not { } offer) return;
        AccountInfo? profile = auth.Profile;
        // The payment link is built only for the profile the catalog was loaded for; otherwise the
        // fallback address is opened.
        navigator.Navigate(profile is not null && ReferenceEquals(profile, catalogProfile)
            ? HttpsUris.BuildRequestUri(payUrl, profile.Credentials.UserId, offer.Id)
            : HttpsUris.FallbackUri);
        // Marking the purchase pending lets later RetryPendingPurchase calls refresh the session
        // so the purchase shows up in it.
        MarkPurchasePending();
    }

    private void Restore()
    {
        navigator.Navigate(HttpsUris.FallbackUri);
        MarkPurchasePending();
    }

    private void MarkPurchasePending()
    {
        purchasePending = true;
        IsRefreshing = true;
    }

    private bool EpochActive(int generation, AccountInfo profile) =>
        generation == epoch && ReferenceEquals(auth.Profile, profile);

    private void ShowError(string code)
    {
        // The code is localized for the inline message and also handed to DisplayMode, which by
        // default is a no-op handler.
        SetState(PurchaseState.Error, LocalizerExtensions.LocalizeKey(localizer, code));
        DisplayMode.Visit(ExecutableCommand.FromHostEntry(localizer, code));
    }

    /// <summary>
    /// The message notification fires whenever the text changes, but state-dependent notifications
    /// fire only on a state change. Error to Error with a new message raises just the message
    /// property.
    /// </summary>
    private void SetState(PurchaseState value, string? message)
    {
        bool changed = state != value;
        state = value;
        if (errorText != message)
        {
            errorText = message;
            OnPropertyChanged(StringResources.CachedString36());
        }
        if (!changed) return;
        OnPropertyChanged(StringResources.CachedString15());
        OnPropertyChanged(StringResources.CachedString24());
        OnPropertyChanged(StringResources.CachedString228());
        OnPropertyChanged(StringResources.CachedString229());
        OnPropertyChanged(StringResources.CachedString79());
        OnPropertyChanged(StringResources.CachedString230());
        OnPropertyChanged(StringResources.CachedString231());
        OnPropertyChanged(StringResources.CachedString210());
        PurchaseCommand.NotifyCanExecuteChanged();
    }

    /// <summary>
    /// Writes the field directly, bypassing the SelectedIndex setter, which would keep the old
    /// index rather than clear it.
    /// </summary>
    private void SetItems(IReadOnlyList<Offer> value)
    {
        items = value;
        selectedIndex = -1;
        OnPropertyChanged(StringResources.CachedString232());
        OnPropertyChanged(StringResources.CachedString207());
        OnPropertyChanged(StringResources.CachedString208());
        OnPropertyChanged(StringResources.CachedString209());
        OnPropertyChanged(StringResources.CachedString210());
        PurchaseCommand.NotifyCanExecuteChanged();
    }

    private void OnAuthPropertyChanged(object? sender, System.ComponentModel.PropertyChangedEventArgs e)
    {
        string? name = e.PropertyName;
        // Only these two auth property names affect the subscription display properties that
        // RefreshToken re-raises.
        if (name == StringResources.CachedString1() || name == StringResources.CachedString2())
            RefreshToken();
    }

    private void RefreshToken()
    {
        OnPropertyChanged(StringResources.CachedString233());
        OnPropertyChanged(StringResources.CachedString234());
        OnPropertyChanged(StringResources.CachedString235());
        OnPropertyChanged(StringResources.CachedString236());
        OnPropertyChanged(StringResources.CachedString237());
        OnPropertyChanged(StringResources.CachedString238());
    }
}
