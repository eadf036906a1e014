/*
 * Backs the sign-in form: it holds the account name, password, remember flag and language index,
 * checks them, and signs in through featureAccess either with credentials or as a guest.
 * LoginAsync first reports empty fields, then applies the byte-length and control-character rules,
 * sets busy, awaits tunnelController.FetchPendingStatusAsync, signs in, saves the profile with
 * StartupCoordinator.TrySaveProfile and writes it into the shared SessionViewModel. The busy flag
 * gates both sign-in commands through their can-execute checks. Failures reach ServerError and the
 * status visitor through ShowError, and ResetForm reloads the fields from session.State.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Accounts;
using App.Metadata;
using App.Models;
using App.Serialization;
using Caching;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using RenleLor.Core.Storage;

namespace RenleLor.Core.ViewModels;

/// <summary>The sign-in view-model — account fields, inline errors, language picker, guest sign-in and the service links.</summary>
public sealed class LoginViewModel : ObservableObject
{
	/// <summary>
	/// Both limits count UTF-8 bytes rather than chars, so a name made of 'é' (2 bytes each)
	/// reaches the 320-byte limit at 160 chars.
	/// </summary>
	private const int MaxEmailBytes = 320;
	private const int MaxPasswordBytes = 4096;

	/// <summary>
	/// No BOM, and throwing on invalid input: a lone surrogate makes GetByteCount throw
	/// EncoderFallbackException instead of silently counting a replacement character.
	/// </summary>
	private static readonly UTF8Encoding strictUtf8 = new UTF8Encoding( false, true );
	private static readonly IReadOnlyList<string> supportedTags = CultureCatalog.SupportedTags;

	private readonly FeatureAccess featureAccess;
	private readonly ProfileStore store;
	private readonly SessionViewModel session;
	private readonly ILocalizer localizer;
	private readonly ISettingsView settingsView;
	private readonly TunnelController tunnelController;
	private string email = StringResources.CachedString23();
	private string password = StringResources.CachedString23();
	private bool rememberAccount = true;
	private bool busy;
	private string? emailError;
	private string? passwordError;
	private string? serverError;
	private int selectedIndex;
	/// <summary>
	/// A non-null default, so GetStatus().Visit can be called before SetStatus without a null
	/// check.
	/// </summary>
	private IVisitor status = NoOpCommandHandler.Instance;
	private readonly IReadOnlyList<string> languageDisplayNames;
	private readonly IAsyncRelayCommand loginCommand;
	private readonly IAsyncRelayCommand guestLoginCommand;
	private readonly IRelayCommand openSupportCommand;
	private readonly IRelayCommand openUpdateCommand;
	private readonly IRelayCommand openStatusCommand;
	private readonly IRelayCommand openAccountCommand;
	private readonly IRelayCommand openReportCommand;

	public LoginViewModel( FeatureAccess featureAccess, ProfileStore store, SessionViewModel session, ILocalizer localizer, INavigator navigator, ISettingsView settingsView, TunnelController tunnelController )
	{
		this.featureAccess = featureAccess;
		this.store = store;
		this.session = session;
		this.localizer = localizer;
		this.settingsView = settingsView;
		this.tunnelController = tunnelController;
		// Can-execute reads IsBusy, so both sign-in commands are disabled while a sign-in runs;
		// SetBusy tells them to re-query.
		loginCommand = new AsyncRelayCommand( LoginAsync, () => !IsBusy() );
		guestLoginCommand = new AsyncRelayCommand( GuestLoginAsync, () => !IsBusy() );
		openSupportCommand = new RelayCommand( () => navigator.Navigate( ServiceEndpoints.SupportEndpoint ) );
		openUpdateCommand = new RelayCommand( () => navigator.Navigate( ServiceEndpoints.UpdateEndpoint ) );
		openStatusCommand = new RelayCommand( () => navigator.Navigate( ServiceEndpoints.StatusEndpoint ) );
		openAccountCommand = new RelayCommand( () => navigator.Navigate( ServiceEndpoints.AccountEndpoint ) );
		openReportCommand = new RelayCommand( () => navigator.Navigate( ServiceEndpoints.ReportEndpoint ) );
		languageDisplayNames = CultureCatalog.DisplayNames;
		ResetForm( false );
	}

	public string GetEmail() => email;

	public void SetEmail( string? value )
	{
		// Null is stored as the default text, and only a real change clears EmailError, so the
		// inline error disappears once the user edits the name; setting the same value keeps it.
		if (SetProperty( ref email, value ?? StringResources.CachedString23(), StringResources.CachedString2() ))
			EmailError = null;
	}

	public string GetPassword() => password;

	public void SetPassword( string? value )
	{
		if (SetProperty( ref password, value ?? StringResources.CachedString23(), StringResources.CachedString70() ))
			PasswordError = null;
	}

	/// <summary>Whether the account name is remembered after sign-in.</summary>
	public bool GetRememberAccount() => rememberAccount;

	public void SetRememberAccount( bool value )
	{
		// Changing rememberAccount also raises a second notice, for a property that depends on it.
		if (SetProperty( ref rememberAccount, value, StringResources.CachedString71() ))
			OnPropertyChanged( StringResources.CachedString72() );
	}

	public bool? GetRememberAccountNullable() => rememberAccount;

	/// <summary>
	/// Adapter for a three-state check box: null maps to false through GetValueOrDefault.
	/// </summary>
	public void SetRememberAccountNullable( bool? value ) => SetRememberAccount( value.GetValueOrDefault() );

	public bool IsBusy() => busy;

	private void SetBusy( bool value )
	{
		// Returning when the value is unchanged means the dependent notice and the command
		// re-query fire only on a real transition.
		if (!SetProperty( ref busy, value, StringResources.CachedString73() ))
			return;
		OnPropertyChanged( StringResources.CachedString74() );
		LoginCommand().NotifyCanExecuteChanged();
		GuestLoginCommand().NotifyCanExecuteChanged();
	}

	public bool IsNotBusy() => !busy;

	public string? EmailError
	{
		get => emailError;
		private set
		{
			// The second notice is for the dependent property that reports whether an error
			// exists.
			if (SetProperty( ref emailError, value, StringResources.CachedString75() ))
				OnPropertyChanged( StringResources.CachedString76() );
		}
	}

	public bool HasEmailError() => emailError != null;

	public string? PasswordError
	{
		get => passwordError;
		private set
		{
			if (SetProperty( ref passwordError, value, StringResources.CachedString77() ))
				OnPropertyChanged( StringResources.CachedString78() );
		}
	}

	public bool HasPasswordError() => passwordError != null;

	public string? ServerError
	{
		get => serverError;
		private set
		{
			if (SetProperty( ref serverError, value, StringResources.CachedString36() ))
				OnPropertyChanged( StringResources.CachedString79() );
		}
	}

	public bool HasServerError() => serverError != null;

	public IVisitor GetStatus() => status;

	/// <summary>
	/// Raises no change notice; the new visitor is used from the next Visit call on.
	/// </summary>
	public void SetStatus( IVisitor value ) => status = value;

	public IReadOnlyList<string> GetLanguageDisplayNames() => languageDisplayNames;

	public int GetSelectedIndex() => selectedIndex;

	public void SetSelectedIndex( int value )
	{
		// An index outside the supported tags is ignored. An unchanged index stops here because
		// SetProperty returns false.
		if (value < 0 || value >= supportedTags.Count || !SetProperty( ref selectedIndex, value, StringResources.CachedString80() ))
			return;
		string selectedServer = supportedTags[value];
		// The index is already stored at this point, but when the tag matches the localizer's
		// current label, neither the session nor the settings view is touched.
		if (selectedServer == localizer.Label)
			return;
		// The session record is copied with only Locale replaced. The session is updated before
		// the localizer label changes, and the settings view is hidden last.
		session.Update( state =>
		{
			return state with { Locale = selectedServer };
		} );
		localizer.Label = selectedServer;
		settingsView.Hide();
	}

	/// <summary>The sign-in page's two-way fields.</summary>
	public string Account { get => GetEmail(); set => SetEmail( value ); }
	public string Password { get => GetPassword(); set => SetPassword( value ); }
	public bool? RememberMe { get => GetRememberAccountNullable(); set => SetRememberAccountNullable( value ); }
	public int SelectedLanguageIndex { get => GetSelectedIndex(); set => SetSelectedIndex( value ); }

	public IAsyncRelayCommand LoginCommand() => loginCommand;
	public IAsyncRelayCommand GuestLoginCommand() => guestLoginCommand;
	public IRelayCommand OpenSupportCommand() => openSupportCommand;
	public IRelayCommand OpenUpdateCommand() => openUpdateCommand;
	public IRelayCommand OpenStatusCommand() => openStatusCommand;
	public IRelayCommand OpenAccountCommand() => openAccountCommand;
	public IRelayCommand OpenReportCommand() => openReportCommand;

	/// <summary>Restores the form from the stored session; keeps the typed account name when <paramref name="keepEmail"/> is set.</summary>
	public void ResetForm( bool keepEmail )
	{
		AccountState state = session.State;
		if (!keepEmail)
			SetEmail( state.RememberAccount ? state.RememberedAccount : StringResources.CachedString23() );
		SetRememberAccount( state.RememberAccount );
		SetPassword( StringResources.CachedString23() );
		EmailError = null;
		PasswordError = null;
		ServerError = null;
		SetBusy( false );
		// IndexOf returns -1 when the current label is not a supported tag, which falls back to
		// index 0. The field is written directly with a manual notice, so a reset never writes the
		// locale back to the session or the localizer.
		int index = supportedTags.ToList().IndexOf( localizer.Label );
		selectedIndex = index < 0 ? 0 : index;
		OnPropertyChanged( StringResources.CachedString80() );
	}

	private async Task LoginAsync()
	{
		// Guards against re-entry even when the command is executed without checking can-execute.
		if (IsBusy())
			return;
		ServerError = null;
		// Only the account name is trimmed; spaces in the password count toward its length.
		string accountName = GetEmail().Trim();
		string enteredPassword = GetPassword();
		EmailError = accountName.Length == 0 ? LocalizerExtensions.Localize( localizer, StringResources.CachedString725() ) : null;
		PasswordError = enteredPassword.Length == 0 ? LocalizerExtensions.Localize( localizer, StringResources.CachedString726() ) : null;
		// Both inline errors are computed before this check so they appear together; the status
		// line gets the email key when both fields are empty.
		if (emailError != null || passwordError != null)
		{
			GetStatus().Visit( ExecutableCommand.Expanded( emailError != null ? StringResources.CachedString725() : StringResources.CachedString726(), Array.Empty<string>() ) );
			return;
		}
		// Text that is too long, contains control characters or cannot be encoded gets the same
		// key as rejected credentials, and the password is cleared.
		if (!IsValidEmail( accountName ) || !IsValidPassword( enteredPassword ))
		{
			ShowError( StringResources.CachedString239() );
			SetPassword( StringResources.CachedString23() );
			return;
		}
		SetBusy( true );
		try
		{
			// Awaited before sign-in; an exception here lands in the generic catch below.
			await tunnelController.FetchPendingStatusAsync();
			LoginResult result = await featureAccess.SignInAsync( accountName, enteredPassword, default( CancellationToken ) );
			// Kind follows the typed name: "a@b" gives Email and "12345" gives Id. DisplayName
			// prefers the account's email from the result and falls back to the typed name.
			AccountInfo profile = new AccountInfo
			{
				Id = result.Session.UserId,
				Key = result.Session.Token,
				Kind = accountName.Contains( '@' ) ? SessionKind.Email : SessionKind.Id,
				DisplayName = result.Account.Email.Length > 0 ? result.Account.Email : accountName
			};
			StartupCoordinator.TrySaveProfile( store, profile );
			// Read once before the lambda, so the session and the remembered name agree even if
			// the check box changes later.
			bool keepSignedIn = GetRememberAccount();
			session.Update( state =>
			{
				return state with { RememberAccount = keepSignedIn, RememberedAccount = keepSignedIn ? accountName : StringResources.CachedString23() };
			} );
			// The profile is stored before it is published to the session, and AccountError is
			// cleared on success.
			session.Profile = profile;
			session.SessionInfo = result.Account;
			session.AccountError = null;
			SetPassword( StringResources.CachedString23() );
			settingsView.Refresh();
		}
		catch (IpcException ex)
		{
			// The IPC error code is used as the localization key; when it equals the
			// rejected-credentials key, the password is cleared as in the validation path.
			ShowError( ex.Code );
			if (ex.Code == StringResources.CachedString239())
				SetPassword( StringResources.CachedString23() );
		}
		catch (Exception)
		{
			// Any other failure maps to one generic key, and the exception detail is discarded.
			ShowError( StringResources.CachedString637() );
		}
		finally
		{
			// Runs on every path after SetBusy(true), so the commands are always re-enabled.
			SetBusy( false );
		}
	}

	/// <summary>
	/// Guest sign-in validates no fields and leaves the typed name, password and remember setting
	/// as they are; it only clears the old errors.
	/// </summary>
	private async Task GuestLoginAsync()
	{
		if (IsBusy())
			return;
		ServerError = null;
		EmailError = null;
		PasswordError = null;
		SetBusy( true );
		try
		{
			await tunnelController.FetchPendingStatusAsync();
			AuthResult result = await featureAccess.SignInAsGuestAsync( default( CancellationToken ) );
			// The guest profile stores the guest password from the result as GuestCode, with the
			// default display name.
			AccountInfo profile = new AccountInfo
			{
				Id = result.Session.UserId,
				Key = result.Session.Token,
				Kind = SessionKind.Guest,
				DisplayName = StringResources.CachedString23(),
				GuestCode = result.GuestPassword
			};
			StartupCoordinator.TrySaveProfile( store, profile );
			session.Profile = profile;
			session.SessionInfo = result.Account;
			session.AccountError = null;
			settingsView.Refresh();
		}
		catch (IpcException ex)
		{
			ShowError( ex.Code );
		}
		catch (Exception)
		{
			ShowError( StringResources.CachedString637() );
		}
		finally
		{
			SetBusy( false );
		}
	}

	private void ShowError( string key )
	{
		// The same key drives both the inline server error text and the status visitor entry.
		ServerError = LocalizerExtensions.LocalizeKey( localizer, key );
		GetStatus().Visit( ExecutableCommand.FromHostEntry( localizer, key ) );
	}

	/// <summary>True when the account name has no control characters and is 1 to 320 UTF-8 bytes long.</summary>
	internal static bool IsValidEmail( string value )
	{
		foreach (char c in value)
		{
			// Rejects code points 0 to 31 and DEL (127); every other character, including
			// non-ASCII text, passes this loop.
			if (c < ' ' || c == 127)
				return false;
		}
		int length = GetUtf8ByteCount( value );
		// An empty name gives 0, and text that fails encoding gives -1, so both fail the lower
		// bound; a 321-byte name fails the upper one.
		return length >= 1 && length <= MaxEmailBytes;
	}

	/// <summary>True when the password is 1 to 4096 UTF-8 bytes long.</summary>
	internal static bool IsValidPassword( string value )
	{
		int length = GetUtf8ByteCount( value );
		return length >= 1 && length <= MaxPasswordBytes;
	}

	/// <summary>The strict UTF-8 byte count, or -1 when the text cannot be encoded.</summary>
	private static int GetUtf8ByteCount( string value )
	{
		try
		{
			return strictUtf8.GetByteCount( value );
		}
		catch (EncoderFallbackException)
		{
			return -1;
		}
	}
}
