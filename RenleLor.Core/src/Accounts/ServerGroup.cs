using System;
using System.Collections.Generic;
using System.Linq;
using App.Metadata;
using CommunityToolkit.Mvvm.ComponentModel;

namespace Accounts;

/// <summary>
/// A selectable group of server locations. The selection is observable, and every change of it
/// is passed on to the owner.
/// </summary>
public sealed class ServerGroup : ObservableObject
{
	/// <summary>Invoked with a just-toggled group.</summary>
	private readonly Action<ServerGroup>? toggled;

	private bool isSelected;
	private bool wasSelected;
	private readonly string countryCode;
	private readonly bool pinned;
	private readonly bool recommended;
	private readonly string countryName;
	private readonly string countText;
	private readonly string statusText;
	private readonly string? badgeText;
	private readonly IReadOnlyList<ServerLocation> locations;
	private readonly ServerLocation? firstLocation;

	public ServerGroup( string countryCode, string countryName, string countText, string statusText, string? badgeText, IReadOnlyList<ServerLocation> locations, bool selected, Action<ServerGroup>? toggled = null, bool pinned = false, bool recommended = false )
	{
		this.countryCode = countryCode;
		this.pinned = pinned;
		this.recommended = recommended;
		this.countryName = countryName;
		this.countText = countText;
		this.statusText = statusText;
		this.badgeText = badgeText;
		this.locations = locations;
		// Only a location with a non-empty selected mark can become the first location; with none,
		// FirstLocation stays null.
		firstLocation = locations.FirstOrDefault( l => l.HasSelectedMark() );
		isSelected = selected;
		// wasSelected starts equal to the initial selection, so a group created selected counts as
		// already selected once.
		wasSelected = selected;
		this.toggled = toggled;
	}

	public string GetCountryCode() => countryCode;
	public bool IsPinned() => pinned;
	public bool IsRecommended() => recommended;
	public string GetCountryName() => countryName;
	public string GetCountText() => countText;
	public string GetStatusText() => statusText;

	/// <summary>Short badge shown beside the group name — null for plain groups.</summary>
	public string? BadgeText => badgeText;

	public bool HasBadge() => BadgeText != null;

	/// <summary>The locations of this group.</summary>
	public IReadOnlyList<ServerLocation> GetLocations() => locations;

	/// <summary>True when this group has at least one location.</summary>
	public bool HasLocations() => GetLocations().Count > 0;

	/// <summary>The first location that carries a selected mark — null when there is none.</summary>
	public ServerLocation? FirstLocation => firstLocation;

	public bool HasFirstLocation() => FirstLocation != null;

	/// <summary>True once the group has been selected at least once.</summary>
	public bool WasSelected() => wasSelected;

	public bool IsSelected()
	{
		return isSelected;
	}

	/// <summary>The expanded state as one two-way value, for the location page.</summary>
	public bool IsExpanded { get => IsSelected(); set => SetSelected( value ); }

	public void SetSelected( bool value )
	{
		// SetProperty returns false when the value is unchanged, so repeated sets raise no events
		// and do not call the owner.
		if (!SetProperty( ref isSelected, value, StringResources.CachedString68() ))
			return;
		// wasSelected only ever goes from false to true; deselecting never clears it, and its
		// change notice is raised once.
		if (value && !wasSelected)
		{
			wasSelected = true;
			OnPropertyChanged( StringResources.CachedString69() );
		}
		// The owner is called after both notices, for selection and deselection alike, so it sees
		// the new state.
		toggled?.Invoke( this );
	}
}
