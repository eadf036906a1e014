/*
 * Holds settings read once from the store at construction, plus the session data bound by
 * listeners, raising change notifications through ObservableObject. Update swaps the settings
 * through a caller-supplied function, writes them back, then announces the change; Reset clears
 * the session fields but keeps the settings.
 */
using System;
using System.Collections.Generic;
using CommunityToolkit.Mvvm.ComponentModel;
using App.Metadata;
using App.Models;
namespace Accounts
{
/// <summary>
/// The signed-in session and saved settings. Profile, SessionInfo and State are announced under the
/// names their listeners compare with.
/// </summary>
public sealed class SessionViewModel : ObservableObject
{
private readonly IValueHolder _store;
private AccountState _settings;
private AccountInfo? _selectedProfile;
private SessionInfo? _sessionInfo;
private IReadOnlyList<Country>? _countries;
private bool _countriesLoaded;
private string? _accountError;
public SessionViewModel(IValueHolder store)
{
_store = store ?? throw new ArgumentNullException(nameof(store));
_settings = store.GetValue();
}
public AccountState State => _settings;
public AccountInfo? Profile
{
get => _selectedProfile;
set => SetProperty(ref _selectedProfile, value, StringResources.CachedString1());
}
public SessionInfo? SessionInfo
{
get => _sessionInfo;
set => SetProperty(ref _sessionInfo, value, StringResources.CachedString2());
}
public IReadOnlyList<Country>? Countries
{
get => _countries;
set => SetProperty(ref _countries, value);
}
internal bool CountriesLoaded
{
get => _countriesLoaded;
// Unlike the other setters, this raises no change notification.
set => _countriesLoaded = value;
}
public string? AccountError
{
get => _accountError;
set => SetProperty(ref _accountError, value);
}
public void Update(Func<AccountState, AccountState> mutator)
{
ArgumentNullException.ThrowIfNull(mutator);
// The in-memory settings change before the write, so State keeps the new value even when saving
// fails.
_settings = mutator(_settings);
// Only I/O and access errors are swallowed; any other exception propagates and skips the
// notification below.
try
{
_store.SetValue(_settings);
}
catch (System.IO.IOException)
{
}
catch (UnauthorizedAccessException)
{
}
OnPropertyChanged(StringResources.CachedString6());
}
public void Reset()
{
Profile = null;
SessionInfo = null;
Countries = null;
CountriesLoaded = false;
AccountError = null;
}
}
}
