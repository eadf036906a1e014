using System;
using System.Collections.Generic;
using CommunityToolkit.Mvvm.ComponentModel;
using App.Metadata;
using App.Models;
namespace Accounts
{
/// <summary>
/// The signed-in session and saved settings. Profile, Token and State are announced under the
/// names their listeners compare with.
/// </summary>
public sealed class SessionViewModel : ObservableObject
{
private readonly IValueHolder _store;
private AccountState _settings;
private AccountInfo? _selectedProfile;
private SessionInfo? _connectConfig;
private IReadOnlyList<Country>? _servers;
private bool _connecting;
private string? _error;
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
public SessionInfo? Token
{
get => _connectConfig;
set => SetProperty(ref _connectConfig, value, StringResources.CachedString2());
}
public IReadOnlyList<Country>? Alerts
{
get => _servers;
set => SetProperty(ref _servers, value);
}
internal bool IsLoading
{
get => _connecting;
// Unlike the other properties, setting this raises no change notification.
set => _connecting = value;
}
public string? Username
{
get => _error;
set => SetProperty(ref _error, value);
}
public void Update(Func<AccountState, AccountState> mutator)
{
ArgumentNullException.ThrowIfNull(mutator);
// The new state replaces the old before saving, so if the store throws an IO or access error the
// change stays in memory only and State is still announced.
_settings = mutator(_settings);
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
// Clears the account data only; State and the stored settings are kept.
Profile = null;
Token = null;
Alerts = null;
IsLoading = false;
Username = null;
}
}
}
