/*
 * Loads a country and region catalog for the signed-in account, keeps the last result in memory
 * and in an account- and locale-keyed cache, and turns it into country rows and recent-server rows
 * that a search box narrows. Full loads (LoadLocationsAsync, or ClearSearchAsync through
 * ResolveSessionAsync) empty the list first, while RefreshAsync refetches behind the list already
 * shown. Each full load and each account change bumps _requestId, and code resuming after an await
 * drops its result if that counter has moved. Apply pushes a record into _categories, the session
 * and the title, then RebuildFromCache builds every row and RebuildFiltered narrows them into the
 * visible lists before UpdateMetaResult recomputes the empty message and flags.
 */
using Accounts;
using App.Metadata;
using App.Models;
using App.Serialization;
using Caching;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Threading.Tasks;

namespace RenleLor.Core.ViewModels;

public sealed class LocationsViewModel : ObservableObject
{
	public const int DefaultIndex = 0;

	public const int FirstIndex = 1;

	private readonly FeatureAccess _catalog;

	private readonly SessionViewModel _session;

	private readonly ILocalizer _loc;

	private readonly ILease _lease;

	private readonly ISettingsView _settingsView;

	private readonly TunnelController _tunnel;

	private readonly ILocationCache _cache;

	/// <summary>
	/// Country ids whose groups are open, compared ordinally; rows read it when rebuilt,
	/// SetExpanded keeps it current, ClearSearchAsync empties it, and Apply adds the country
	/// holding the selected server.
	/// </summary>
	private readonly HashSet<string> _expanded = new HashSet<string>(StringComparer.Ordinal);

	/// <summary>
	/// Last record stored or loaded; ResolveSessionAsync reuses it when account and locale match,
	/// and RefreshLocationsAsync compares it by reference to spot a newer store.
	/// </summary>
	private CachedLocations? _cached;

	/// <summary>
	/// The refresh in flight, handed to overlapping RefreshAsync callers so only one fetch runs at
	/// a time.
	/// </summary>
	private Task? _refreshLocationsTask;

	private bool _isRefreshingLocations;

	private string? _lastUpdated;

	private string? _lastUpdatedDetail;

	private long? _activeSessionId;

	/// <summary>
	/// Raw countries of the applied record; SetState empties it while a load runs.
	/// </summary>
	private IReadOnlyList<Country> _categories = Array.Empty<Country>();

	/// <summary>
	/// Unfiltered country rows from RebuildFromCache; the source for filtering and for
	/// SelectCountry.
	/// </summary>
	private IReadOnlyList<ServerGroup> _cachedCountryRows = Array.Empty<ServerGroup>();

	/// <summary>
	/// Unfiltered recent-server rows, in the order of the session's recent connections.
	/// </summary>
	private IReadOnlyList<ServerLocation> _cachedCityRows = Array.Empty<ServerLocation>();

	private IReadOnlyList<ServerGroup> _countries = Array.Empty<ServerGroup>();

	private IReadOnlyList<ServerLocation> _cities = Array.Empty<ServerLocation>();

	/// <summary>
	/// Whitespace-separated pieces of the search text; empty means no filter.
	/// </summary>
	private string[] _searchTokens = Array.Empty<string>();

	private Country? _currentLocation;

	/// <summary>
	/// Generation counter raised by every full load and every account change; async work captures
	/// it and gives up if it differs after an await.
	/// </summary>
	private int _requestId;

	/// <summary>
	/// Generation of the latest load that showed Loading; OnSessionChanged checks it equals
	/// _requestId to learn whether that load is still current, and -1 keeps it from matching the
	/// initial counter of 0.
	/// </summary>
	private int _listenerGeneration = -1;

	/// <summary>
	/// Reload started by OnSessionChanged after an account switch interrupted a load;
	/// GetLastLoadTask exposes it.
	/// </summary>
	private Task _sessionReacquireTask = Task.CompletedTask;

	/// <summary>
	/// Last search status announced, so an unchanged count is not announced twice.
	/// </summary>
	private string? _lastSearchStatus;

	private ListState _listState;

	private string? _errorMessage;

	private string _searchText = StringResources.CachedString23();

	/// <summary>
	/// Tab index, kept to 0 or 1 by SetSelectedTab.
	/// </summary>
	private int _listMode;

	private string? _emptyMessage;

	private TimeZoneInfo _displayTimeZone = TimeZoneInfo.Local;

	private readonly IAsyncRelayCommand _refreshCommand;

	private readonly IAsyncRelayCommand _reloadCommand;

	private readonly IRelayCommand _clearCommand;

	/// <summary>
	/// Receives status and error commands; starts as NoOpCommandHandler.Instance until
	/// SetStatusPresenter replaces it.
	/// </summary>
	private IVisitor _statusPresenter = NoOpCommandHandler.Instance;

	/// <summary>
	/// A missing cache becomes new LocationCache(null), and the current profile id is recorded so a
	/// change event with the same account is ignored. The refresh command asks CanExecuteRefresh,
	/// and the clear command calls settingsView.Save.
	/// </summary>
	public LocationsViewModel(FeatureAccess featureAccess, SessionViewModel session, ILocalizer localizer, ILease lease, ISettingsView settingsView, TunnelController tunnel, ILocationCache? cache = null)
	{
		_catalog = featureAccess;
		_session = session;
		_loc = localizer;
		_lease = lease;
		_settingsView = settingsView;
		_tunnel = tunnel;
		_cache = cache ?? new LocationCache(null);
		_activeSessionId = session.Profile?.Id;
		_reloadCommand = new AsyncRelayCommand(LoadLocationsAsync);
		_refreshCommand = new AsyncRelayCommand(RefreshAsync, CanExecuteRefresh);
		_clearCommand = new RelayCommand(settingsView.Save);
		session.PropertyChanged += OnSessionPropertyChanged;
	}

	public ListState GetState()
	{
		return _listState;
	}

	/// <summary>
	/// Raises the related notifications only when the state really changes, and re-queries the
	/// refresh command so bound buttons enable or disable.
	/// </summary>
	private void ChangeState(ListState state)
	{
		if (SetProperty(ref _listState, state, StringResources.CachedString15()))
		{
			OnPropertyChanged(StringResources.CachedString24());
			OnPropertyChanged(StringResources.CachedString25());
			OnPropertyChanged(StringResources.CachedString26());
			NotifyDerivedStateChanged();
		}
	}

	public bool GetIsRefreshing()
	{
		return _isRefreshingLocations;
	}

	/// <summary>
	/// Like ChangeState, notifies and re-queries the refresh command only on an actual change.
	/// </summary>
	private void SetRefreshing(bool value)
	{
		if (SetProperty(ref _isRefreshingLocations, value, StringResources.CachedString27()))
		{
			OnPropertyChanged(StringResources.CachedString28());
			NotifyDerivedStateChanged();
		}
	}

	/// <summary>
	/// False while a refresh runs or a full load shows Loading; the refresh command's CanExecute
	/// reads this.
	/// </summary>
	public bool CanRefresh
	{
		get
		{
			if (!_isRefreshingLocations)
			{
				return _listState != ListState.Loading;
			}
			return false;
		}
	}

	public string GetButtonText()
	{
		// Picks between two localized keys depending on whether a refresh is running.
		return LocalizerExtensions.Localize(_loc, _isRefreshingLocations ? StringResources.CachedString30() : StringResources.CachedString29());
	}

	public string? Title
	{
		get
		{
			return _lastUpdated;
		}
		private set
		{
			if (SetProperty(ref _lastUpdated, value, StringResources.CachedString31()))
			{
				OnPropertyChanged(StringResources.CachedString32());
			}
		}
	}

	public bool HasTitle => _lastUpdated != null;

	public string? Subtitle
	{
		get
		{
			return _lastUpdatedDetail;
		}
		private set
		{
			if (SetProperty(ref _lastUpdatedDetail, value, StringResources.CachedString33()))
			{
				OnPropertyChanged(StringResources.CachedString34());
			}
		}
	}

	public bool HasSubtitle => _lastUpdatedDetail != null;

	public TimeZoneInfo GetDisplayTimeZone()
	{
		return _displayTimeZone;
	}

	public void SetDisplayTimeZone(TimeZoneInfo timeZone)
	{
		_displayTimeZone = timeZone;
	}

	public IAsyncRelayCommand GetRefreshCommand()
	{
		return _refreshCommand;
	}

	private void NotifyDerivedStateChanged()
	{
		OnPropertyChanged(StringResources.CachedString35());
		// Lets bound controls re-read CanExecuteRefresh after loading or refreshing state moves.
		GetRefreshCommand()?.NotifyCanExecuteChanged();
	}

	public bool IsLoading => _listState == ListState.Loading;

	public bool IsShowingList => _listState == ListState.List;

	public bool HasError => _listState == ListState.Error;

	public string? ErrorMessage
	{
		get
		{
			return _errorMessage;
		}
		private set
		{
			SetProperty(ref _errorMessage, value, StringResources.CachedString36());
		}
	}

	public string GetSearchText()
	{
		return _searchText;
	}

	public void SetSearchText(string value)
	{
		// Null is replaced by the default search text; nothing below runs when the text is
		// unchanged.
		if (SetProperty(ref _searchText, value ?? StringResources.CachedString23(), StringResources.CachedString37()))
		{
			// A middle dot counts as a separator too, so "Paris·Nord  east" becomes the three
			// tokens Paris, Nord and east; the null separator array splits on whitespace.
			_searchTokens = _searchText.Replace('·', ' ').Split((char[]?)null, StringSplitOptions.RemoveEmptyEntries);
			RebuildFiltered();
			UpdateSearchStatus();
		}
	}

	/// <summary>The search box's two-way text.</summary>
	public string SearchText { get => GetSearchText(); set => SetSearchText(value); }

	public bool IsRefreshing => GetIsRefreshing();

	public int GetSelectedTab()
	{
		return _listMode;
	}

	public void SetSelectedTab(int value)
	{
		// Values outside 0..1 are silently ignored, as is setting the current tab again.
		if (value is < 0 or > 1 || !SetProperty(ref _listMode, value, StringResources.CachedString38()))
		{
			return;
		}
		OnPropertyChanged(StringResources.CachedString39());
		OnPropertyChanged(StringResources.CachedString40());
		// The empty message depends on the tab, so it is recomputed.
		UpdateMetaResult();
	}

	public bool IsFirstTab => _listMode == 0;

	public bool IsSecondTab => _listMode == 1;

	public IReadOnlyList<ServerGroup> GetVisibleCountries()
	{
		return _countries;
	}

	private void SetVisibleCountries(IReadOnlyList<ServerGroup> value)
	{
		SetProperty(ref _countries, value, StringResources.CachedString41());
	}

	public IReadOnlyList<ServerLocation> GetVisibleServers()
	{
		return _cities;
	}

	private void SetVisibleServers(IReadOnlyList<ServerLocation> value)
	{
		SetProperty(ref _cities, value, StringResources.CachedString42());
	}

	public bool HasSelectedLocation => _currentLocation != null;

	public bool HasFavoriteLocations
	{
		get
		{
			// Only counts recommended countries while the list is shown.
			if (IsShowingList)
			{
				return _categories.Any((Country country) => country.IsRecommended);
			}
			return false;
		}
	}

	public bool HasCountries
	{
		get
		{
			if (IsShowingList && IsFirstTab)
			{
				return GetVisibleCountries().Count > 0;
			}
			return false;
		}
	}

	public bool HasServers
	{
		get
		{
			if (IsShowingList && IsSecondTab)
			{
				return GetVisibleServers().Count > 0;
			}
			return false;
		}
	}

	public bool HasSearchResults
	{
		get
		{
			// True when an empty message is shown while a search is active.
			if (HasEmptyMessage)
			{
				return _searchTokens.Length != 0;
			}
			return false;
		}
	}

	public bool ShowsNoSearchResults
	{
		get
		{
			// Second tab is empty with no search, although the catalog itself has countries.
			if (HasEmptyMessage && IsSecondTab && _searchTokens.Length == 0)
			{
				return _categories.Count > 0;
			}
			return false;
		}
	}

	public string? EmptyMessage
	{
		get
		{
			return _emptyMessage;
		}
		private set
		{
			if (SetProperty(ref _emptyMessage, value, StringResources.CachedString43()))
			{
				OnPropertyChanged(StringResources.CachedString44());
			}
		}
	}

	public bool HasEmptyMessage => _emptyMessage != null;

	public IAsyncRelayCommand GetReloadCommand()
	{
		return _reloadCommand;
	}

	public IRelayCommand GetClearCommand()
	{
		return _clearCommand;
	}

	/// <summary>
	/// Writes the search fields directly instead of through SetSearchText, so no filter pass or
	/// status announcement runs; the rows are rebuilt by the load that follows. Tab returns to 0,
	/// every group collapses, and the subtitle is cleared.
	/// </summary>
	public Task ClearSearchAsync()
	{
		_searchText = StringResources.CachedString23();
		_searchTokens = Array.Empty<string>();
		OnPropertyChanged(StringResources.CachedString37());
		_listMode = 0;
		OnPropertyChanged(StringResources.CachedString38());
		OnPropertyChanged(StringResources.CachedString39());
		OnPropertyChanged(StringResources.CachedString40());
		_expanded.Clear();
		Subtitle = null;
		return ResolveSessionAsync();
	}

	/// <summary>
	/// With no profile a full load runs, which ends in the error state. An in-memory record for the
	/// same account and normalized locale is applied at once without touching the cache; otherwise
	/// the persistent cache is tried.
	/// </summary>
	private Task ResolveSessionAsync()
	{
		AccountInfo? profile = _session.Profile;
		if (profile == null)
		{
			return LoadLocationsAsync();
		}
		string locale = CultureCatalog.NormalizeChineseVariant(_loc.Label);
		if (CanReuseRecord(_cached, profile.Id, locale))
		{
			Apply(_cached!, notifySession: false);
			return Task.CompletedTask;
		}
		return LoadFromCacheAsync(profile, locale);
	}

	/// <summary>
	/// Starts a new generation and empties the list. A failing cache read counts as a miss. After
	/// the await the record is used only if no newer request began and the session account and
	/// locale still match the values it was read for; notifySession stays false so CountriesLoaded
	/// is not set from cached data.
	/// </summary>
	private async Task LoadFromCacheAsync(AccountInfo profile, string locale)
	{
		int requestId = ++_requestId;
		_listenerGeneration = requestId;
		SetState(ListState.Loading);
		CachedLocations? cached;
		try
		{
			cached = await _cache.LoadAsync(profile.Id, locale);
		}
		catch (Exception)
		{
			cached = null;
		}
		if (requestId != _requestId)
		{
			return;
		}
		if (cached != null && CanReuseRecord(cached, profile.Id, locale) && _session.Profile?.Id == profile.Id && CultureCatalog.NormalizeChineseVariant(_loc.Label) == locale)
		{
			_cached = cached;
			Apply(cached, notifySession: false);
			return;
		}
		// Falls back to a network load, which takes its own new generation.
		await LoadLocationsAsync();
	}

	/// <summary>
	/// Overlapping calls share the running refresh; during a full load nothing happens; an error
	/// state, no record or no profile means a full load instead.
	/// </summary>
	public Task RefreshAsync()
	{
		if (_refreshLocationsTask != null)
		{
			return _refreshLocationsTask;
		}
		if (_listState == ListState.Loading)
		{
			return Task.CompletedTask;
		}
		if (_listState == ListState.Error || _cached == null || _session.Profile == null)
		{
			return LoadLocationsAsync();
		}
		Task task = RefreshLocationsAsync(_session.Profile, _cached);
		// A task that finished synchronously has already run its finally and cleared the field, so
		// storing it would leave a finished task that every later call returns instead of
		// refreshing.
		_refreshLocationsTask = (task.IsCompleted ? null : task);
		return task;
	}

	/// <summary>
	/// Does not raise _requestId, so the current list stays visible while the fetch runs; any full
	/// load or account change started meanwhile still invalidates it.
	/// </summary>
	private async Task RefreshLocationsAsync(AccountInfo profile, CachedLocations cached)
	{
		int requestId = _requestId;
		string locale = CultureCatalog.NormalizeChineseVariant(_loc.Label);
		SetRefreshing(true);
		Subtitle = null;
		try
		{
			IReadOnlyList<Country>? countries = null;
			try
			{
				// A failed fetch is swallowed and leaves countries null, handled below.
				countries = await _catalog.GetCountriesAsync(profile.Credentials, locale, default);
			}
			catch (Exception)
			{
			}
			// Gives up when a newer request started, another record was stored, or the account or
			// locale moved during the fetch.
			if (requestId != _requestId || !ReferenceEquals(_cached, cached) || _session.Profile?.Id != profile.Id || CultureCatalog.NormalizeChineseVariant(_loc.Label) != locale)
			{
				return;
			}
			if (countries == null)
			{
				// The list is kept; only the subtitle and a status command report the failed
				// refresh.
				Subtitle = LocalizerExtensions.Localize(_loc, StringResources.CachedString724());
				GetStatusPresenter().Visit(ExecutableCommand.Literal(StringResources.CachedString724(), Array.Empty<string>()));
				return;
			}
			CachedLocations updated = Store(profile, locale, countries);
			Apply(updated, notifySession: true);
		}
		finally
		{
			_refreshLocationsTask = null;
			SetRefreshing(false);
		}
	}

	/// <summary>
	/// Starts a new generation and clears list, error and subtitle before fetching. A missing
	/// profile becomes an IpcException so it takes the same error path as a failed call; an
	/// IpcException's Code is used as the localization key and any other exception maps to one
	/// generic key.
	/// </summary>
	public async Task LoadLocationsAsync()
	{
		int requestId = ++_requestId;
		_listenerGeneration = requestId;
		SetState(ListState.Loading);
		ErrorMessage = null;
		Subtitle = null;
		AccountInfo? profile = _session.Profile;
		string? errorKey = null;
		try
		{
			if (profile == null)
			{
				throw new IpcException(StringResources.CachedString241());
			}
			string locale = CultureCatalog.NormalizeChineseVariant(_loc.Label);
			IReadOnlyList<Country> countries = await _catalog.GetCountriesAsync(profile.Credentials, locale, default);
			// A newer request owns the list now; return without storing or showing an error.
			if (requestId != _requestId)
			{
				return;
			}
			CachedLocations cached = Store(profile, locale, countries);
			// If the locale changed during the fetch, the result is stored under the old locale
			// but not shown; errorKey stays null and the load below repeats with the new locale.
			if (CultureCatalog.NormalizeChineseVariant(_loc.Label) == locale)
			{
				Apply(cached, notifySession: true);
				return;
			}
		}
		catch (IpcException ex)
		{
			errorKey = ex.Code;
		}
		catch (Exception)
		{
			errorKey = StringResources.CachedString637();
		}
		if (errorKey == null)
		{
			await LoadLocationsAsync();
			return;
		}
		// An error from a superseded request is not shown.
		if (requestId == _requestId)
		{
			ErrorMessage = LocalizerExtensions.LocalizeKey(_loc, errorKey);
			ChangeState(ListState.Error);
			GetStatusPresenter().Visit(ExecutableCommand.FromHostEntry(_loc, errorKey));
		}
	}

	/// <summary>
	/// Enters a state while emptying catalog, selection, rows and title, then recomputes the empty
	/// message for the now-empty lists.
	/// </summary>
	private void SetState(ListState state)
	{
		ChangeState(state);
		_categories = Array.Empty<Country>();
		UpdateCurrentLocation();
		_cachedCountryRows = Array.Empty<ServerGroup>();
		SetVisibleCountries(_cachedCountryRows);
		_cachedCityRows = Array.Empty<ServerLocation>();
		SetVisibleServers(_cachedCityRows);
		Title = null;
		UpdateMetaResult();
	}

	/// <summary>
	/// Copies the record into view state and the session; CountriesLoaded is set only for network
	/// results. The title formats CachedAt converted to the display time zone with the localizer's
	/// culture. The state becomes List before the rebuild so the flags UpdateMetaResult raises see
	/// the list as shown.
	/// </summary>
	private void Apply(CachedLocations cached, bool notifySession = false)
	{
		_categories = cached.Countries;
		UpdateCurrentLocation();
		if (_currentLocation != null)
		{
			// Opens the country holding the selected server so the selection stays visible.
			_expanded.Add(_currentLocation.Id);
		}
		_session.Countries = cached.Countries;
		if (notifySession)
		{
			_session.CountriesLoaded = true;
		}
		ErrorMessage = null;
		Title = _loc.Format(StringResources.CachedString45(), new object[] { TimeZoneInfo.ConvertTime(cached.CachedAt, GetDisplayTimeZone()).DateTime.ToString(StringResources.CachedString46(), MainViewModel.GetCultureOrInvariant(_loc.Label)) });
		ChangeState(ListState.List);
		RebuildFromCache();
	}

	private CachedLocations Store(AccountInfo profile, string locale, IReadOnlyList<Country> countries)
	{
		// CachedAt is taken from the lease's Now, not read from the system clock.
		CachedLocations cached = new CachedLocations
		{
			AccountId = profile.Id,
			Locale = locale,
			CachedAt = _lease.Now,
			Countries = countries
		};
		// Set before saving, so in-memory reuse works even if persistence fails.
		_cached = cached;
		try
		{
			_cache.Save(cached);
		}
		catch (Exception ex) when (ex is ArgumentException || ex is IOException || ex is UnauthorizedAccessException || ex is CryptographicException)
		{
		}
		return cached;
	}

	/// <summary>
	/// Reusable only for the same account id and an ordinally equal locale; a null record never is.
	/// </summary>
	private static bool CanReuseRecord(CachedLocations? record, long sessionId, string locale)
	{
		if (record != null && record.AccountId == sessionId)
		{
			return string.Equals(record.Locale, locale, StringComparison.Ordinal);
		}
		return false;
	}

	/// <summary>
	/// Runs on account change events and ignores ones where the id did not change.
	/// </summary>
	private void OnSessionChanged()
	{
		long? sessionId = _session.Profile?.Id;
		if (sessionId == _activeSessionId)
		{
			return;
		}
		_activeSessionId = sessionId;
		// Taken before the increment: true only when a load is showing Loading and is still the
		// latest generation.
		bool wasLoading = _listState == ListState.Loading && _listenerGeneration == _requestId;
		// Invalidates every load and refresh still awaiting.
		_requestId++;
		// Signing out, or switching to an account other than the record's, drops the memory
		// record, title, subtitle and the persistent cache.
		if (!sessionId.HasValue || (_cached != null && _cached.AccountId != sessionId.Value))
		{
			_cached = null;
			Title = null;
			Subtitle = null;
			_cache.Clear();
		}
		// Only a load cut short by the switch is restarted; otherwise the list is left as it
		// stands.
		if (wasLoading && sessionId.HasValue)
		{
			_sessionReacquireTask = ResolveSessionAsync();
		}
	}

	internal Task GetLastLoadTask()
	{
		return _sessionReacquireTask;
	}

	public IVisitor GetStatusPresenter()
	{
		return _statusPresenter;
	}

	public void SetStatusPresenter(IVisitor presenter)
	{
		_statusPresenter = presenter;
	}

	/// <summary>
	/// Announces the match count only while a search is active and the list is shown; it counts
	/// server rows across the visible groups.
	/// </summary>
	private void UpdateSearchStatus()
	{
		if (_searchTokens.Length == 0 || !IsShowingList)
		{
			_lastSearchStatus = null;
			return;
		}
		int count = GetVisibleCountries().Sum((ServerGroup group) => group.GetLocations().Count);
		ExecutableCommand command;
		// Zero and one use their own keys; other counts use a key with the count as an
		// invariant-culture argument, e.g. 3 matches passes "3".
		switch (count)
		{
			case 0:
				command = ExecutableCommand.Literal(StringResources.CachedString49(), Array.Empty<string>());
				break;
			case 1:
				command = ExecutableCommand.Literal(StringResources.CachedString48(), Array.Empty<string>());
				break;
			default:
				command = ExecutableCommand.Literal(StringResources.CachedString47(), new string[] { count.ToString(CultureInfo.InvariantCulture) });
				break;
		}
		// Key plus arguments form the dedupe string, so typing that keeps the same count announces
		// nothing new.
		string status = command.Key + StringResources.CachedString50() + string.Join(StringResources.CachedString50(), command.Arguments);
		if (status != _lastSearchStatus)
		{
			_lastSearchStatus = status;
			GetStatusPresenter().Visit(command);
		}
	}

	/// <summary>
	/// Finds the country holding a region whose Id equals the selected server id; null when nothing
	/// is selected or the server is not in the catalog. Notifies only when the result differs.
	/// </summary>
	private void UpdateCurrentLocation()
	{
		int? selectedId = _session.State.SelectedEntry?.GetServerId();
		Country? country = (selectedId.HasValue ? _categories.FirstOrDefault((Country c) => c.Regions.Any((Region r) => r.Id == selectedId)) : null);
		if (country != _currentLocation)
		{
			_currentLocation = country;
			OnPropertyChanged(StringResources.CachedString51());
		}
	}

	public ServerGroup? GetSelectedCountry()
	{
		return SelectCountry(_currentLocation?.Id);
	}

	/// <summary>
	/// Looks in the unfiltered rows by country code and returns null on no match. On a match the
	/// search is cleared and the first tab chosen so the row is visible, then the group is marked
	/// selected.
	/// </summary>
	public ServerGroup? SelectCountry(string? countryId)
	{
		ServerGroup? group = _cachedCountryRows.FirstOrDefault((ServerGroup g) => g.GetCountryCode() == countryId);
		if (group == null)
		{
			return null;
		}
		SetSearchText(StringResources.CachedString23());
		SetSelectedTab(0);
		group.SetSelected(true);
		return group;
	}

	/// <summary>
	/// Throws on null. The chosen server becomes the session's SelectedEntry through a record
	/// with-expression; when the tunnel is active a connect to it is started without awaiting, then
	/// the settings view is refreshed.
	/// </summary>
	public void SelectServer(ServerLocation server)
	{
		ArgumentNullException.ThrowIfNull(server, StringResources.CachedString52());
		ProfileEntry entry = new ProfileEntry(server.GetServerId(), server.GetCountryCode(), server.GetRegionName());
		_session.Update((AccountState state) =>
		{
			return state with { SelectedEntry = entry };
		});
		if (_tunnel.IsActive)
		{
			_tunnel.ConnectAsync(entry.GetServerId());
		}
		_settingsView.Refresh();
	}

	/// <summary>
	/// Builds one group per country and one row per region, plus recent rows for regions whose ids
	/// appear in the session's recent connections. Badge, mark and title texts are localized once
	/// per rebuild, and the token validity check uses the lease's Now.
	/// </summary>
	private void RebuildFromCache()
	{
		List<ServerGroup> groups = new List<ServerGroup>();
		Dictionary<int, ServerLocation> recentServers = new Dictionary<int, ServerLocation>();
		HashSet<int> recentIds = _session.State.RecentConnections.Select((ProfileEntry entry) => entry.GetServerId()).ToHashSet();
		bool tokenValid = TokenValidator.IsValid(_session.SessionInfo, _lease.Now);
		string statusText = LocalizerExtensions.Localize(_loc, StringResources.CachedString53());
		string dynamicText = LocalizerExtensions.Localize(_loc, StringResources.CachedString54());
		string selectedText = LocalizerExtensions.Localize(_loc, StringResources.CachedString55());
		foreach (Country country in _categories)
		{
			string countryName = LocalizerExtensions.LocalizeUpper(_loc, country.Id);
			Dictionary<int, string> titles = ResolveTitles(country.Regions);
			List<ServerLocation> servers = new List<ServerLocation>();
			foreach (Region region in country.Regions)
			{
				string regionName = titles.GetValueOrDefault(region.Id, region.Name);
				// The dynamic badge shows only for regions of one type while the session token is
				// not valid.
				string? badge = ((!tokenValid && region.Type == StringResources.CachedString56()) ? dynamicText : null);
				int? selectedId = _session.State.SelectedEntry?.GetServerId();
				string mark = ((selectedId == region.Id) ? selectedText : StringResources.CachedString23());
				servers.Add(new ServerLocation(region, country.Id, countryName, null, badge, statusText, mark, SelectServer, regionName));
				if (recentIds.Contains(region.Id))
				{
					string recentTitle = _loc.Format(StringResources.CachedString57(), new object[] { countryName, regionName });
					// TryAdd keeps the first row if a region id appears under two countries.
					recentServers.TryAdd(region.Id, new ServerLocation(region, country.Id, countryName, recentTitle, badge, statusText, mark, SelectServer, regionName));
				}
			}
			// The Count guard matters because All on an empty region list is true.
			bool allDynamic = servers.Count > 0 && !tokenValid && country.Regions.All((Region region) => region.Type == StringResources.CachedString56());
			// Recommended countries use their own count format; the open state comes from
			// _expanded, and SetExpanded is the callback that keeps it current.
			groups.Add(new ServerGroup(country.Id, countryName, country.IsRecommended ? _loc.Format(StringResources.CachedString58(), new object[] { servers.Count }) : FormatLocationCount(servers.Count), statusText, allDynamic ? dynamicText : null, servers, _expanded.Contains(country.Id), SetExpanded, false, country.IsRecommended));
		}
		_cachedCountryRows = groups;
		// Recent rows follow the order of RecentConnections, and entries no longer in the catalog are
		// dropped by OfType.
		_cachedCityRows = _session.State.RecentConnections.Select((ProfileEntry entry) => recentServers.GetValueOrDefault(entry.GetServerId())).OfType<ServerLocation>().ToArray();
		RebuildFiltered();
	}

	/// <summary>
	/// Only names shared by several regions, compared trimmed and case-insensitively, get numbered
	/// titles, numbered from 1 by ascending Id. For ids 12 "Paris" and 7 "paris ", id 7 gets number
	/// 1 and id 12 number 2; unique names are left out and fall back to region.Name.
	/// </summary>
	private Dictionary<int, string> ResolveTitles(IReadOnlyList<Region> regions)
	{
		Dictionary<int, string> titles = new Dictionary<int, string>();
		foreach (IGrouping<string, Region> group in regions.GroupBy((Region r) => r.Name.Trim(), StringComparer.OrdinalIgnoreCase))
		{
			if (group.Count() > 1)
			{
				int number = 1;
				foreach (Region item in group.OrderBy((Region r) => r.Id))
				{
					titles[item.Id] = _loc.Format(StringResources.CachedString59(), new object[] { item.Name, number++ });
				}
			}
		}
		return titles;
	}

	/// <summary>
	/// Every count other than 1, zero included, uses the plural format with the number.
	/// </summary>
	private string FormatLocationCount(int count)
	{
		if (count != 1)
		{
			return _loc.Format(StringResources.CachedString47(), new object[] { count });
		}
		return LocalizerExtensions.Localize(_loc, StringResources.CachedString48());
	}

	/// <summary>
	/// Without tokens the unfiltered lists are shown. Otherwise, per group, tokens already found in
	/// the country name or code are dropped, and servers must contain every remaining token: for
	/// "france par" in France only "par" filters the servers. If no token is left, the whole group
	/// stays.
	/// </summary>
	private void RebuildFiltered()
	{
		if (_searchTokens.Length == 0)
		{
			SetVisibleCountries(_cachedCountryRows);
			SetVisibleServers(_cachedCityRows);
		}
		else
		{
			List<ServerGroup> groups = new List<ServerGroup>();
			HashSet<int> matchedServerIds = new HashSet<int>();
			foreach (ServerGroup group in _cachedCountryRows)
			{
				string[] tokens = _searchTokens.Where((string token) => !ContainsAll(group.GetCountryName(), token) && !ContainsAll(group.GetCountryCode(), token)).ToArray();
				IReadOnlyList<ServerLocation> servers = ((tokens.Length != 0) ? group.GetLocations().Where((ServerLocation server) => tokens.All((string t) => ContainsAll(server.GetDisplayName(), t))).ToArray() : group.GetLocations());
				// A recommended group is kept with no servers only when the country itself matched
				// every token.
				if (servers.Count > 0 || (group.IsRecommended() && tokens.Length == 0))
				{
					matchedServerIds.UnionWith(servers.Select((ServerLocation server) => server.GetServerId()));
					bool isFiltered = servers.Count < group.GetLocations().Count;
					// Filtered counts use a format taking shown and total counts, e.g. 2 and 5.
					string countText = (group.IsRecommended() ? _loc.Format(StringResources.CachedString58(), new object[] { servers.Count }) : (isFiltered ? _loc.Format(StringResources.CachedString60(), new object[] { servers.Count, group.GetLocations().Count }) : group.GetCountText()));
					// Filtered copies open whenever they have matches and get no expand callback,
					// so opening them never changes _expanded.
					groups.Add(new ServerGroup(group.GetCountryCode(), group.GetCountryName(), countText, group.GetStatusText(), group.BadgeText, servers, servers.Count > 0, null, isFiltered, group.IsRecommended()));
				}
			}
			SetVisibleCountries(groups);
			// Recent rows are narrowed to servers matched in the country groups.
			SetVisibleServers(_cachedCityRows.Where((ServerLocation server) => matchedServerIds.Contains(server.GetServerId())).ToArray());
		}
		UpdateMetaResult();
	}

	/// <summary>
	/// The empty message is cleared while the list is hidden or the current tab has rows; otherwise
	/// it names the search, or the empty tab. The five notifications are raised every time, changed
	/// or not.
	/// </summary>
	private void UpdateMetaResult()
	{
		if (!IsShowingList || HasCountries || HasServers)
		{
			EmptyMessage = null;
		}
		else
		{
			EmptyMessage = LocalizerExtensions.Localize(_loc, (_searchTokens.Length != 0) ? StringResources.CachedString49() : (IsSecondTab ? StringResources.CachedString62() : StringResources.CachedString61()));
		}
		OnPropertyChanged(StringResources.CachedString63());
		OnPropertyChanged(StringResources.CachedString64());
		OnPropertyChanged(StringResources.CachedString65());
		OnPropertyChanged(StringResources.CachedString66());
		OnPropertyChanged(StringResources.CachedString67());
	}

	/// <summary>
	/// Callback from a group row; records its selected state by country code so later rebuilds
	/// restore it.
	/// </summary>
	private void SetExpanded(ServerGroup group)
	{
		if (group.IsSelected())
		{
			_expanded.Add(group.GetCountryCode());
			return;
		}
		_expanded.Remove(group.GetCountryCode());
	}

	private static bool ContainsAll(string text, string value)
	{
		// Invariant substring test ignoring case, diacritics, kana type and width, so "São Paulo"
		// matches "sao".
		return CultureInfo.InvariantCulture.CompareInfo.IndexOf(text, value, CompareOptions.IgnoreCase | CompareOptions.IgnoreNonSpace | CompareOptions.IgnoreKanaType | CompareOptions.IgnoreWidth) >= 0;
	}

	private bool CanExecuteRefresh()
	{
		return CanRefresh;
	}

	private void OnSessionPropertyChanged(object? sender, PropertyChangedEventArgs e)
	{
		// One property triggers the account check; the two below rebuild rows while the list is
		// shown, and both checks run independently.
		if (e.PropertyName == StringResources.CachedString1())
		{
			OnSessionChanged();
		}
		if (IsShowingList && (e.PropertyName == StringResources.CachedString6() || e.PropertyName == StringResources.CachedString2()))
		{
			UpdateCurrentLocation();
			RebuildFromCache();
		}
	}
}
