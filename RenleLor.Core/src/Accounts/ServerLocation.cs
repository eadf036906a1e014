using System;
using App.Models;
using CommunityToolkit.Mvvm.Input;

namespace Accounts;

/// <summary>
/// One server location of a group, with its labels and the command that connects to it.
/// </summary>
public sealed class ServerLocation
{
	private readonly int serverId;
	private readonly string countryCode;
	private readonly string countryName;
	private readonly string selectedMark;
	private readonly bool hasRecentTitle;
	private readonly bool isRecent;
	private readonly string regionName;
	private readonly string displayName;
	private readonly string recentDisplay;
	private readonly string? badgeLabel;
	private readonly string tierLabel;
	private readonly IRelayCommand connectCommand;

	public ServerLocation( Region region, string countryCode, string countryName, string? recentTitle, string? badgeText, string tierLabel, string selectedMark, Action<ServerLocation> onConnect, string? displayName = null )
	{
		serverId = region.Id;
		this.countryCode = countryCode;
		this.countryName = countryName;
		regionName = region.Name;
		// Without an explicit display name the region name is used, and the recent display falls
		// back to it too.
		this.displayName = displayName ?? GetRegionName();
		hasRecentTitle = recentTitle != null;
		// A recent title alone is not enough: when the country name equals the region name,
		// ignoring case and surrounding spaces, the location is not recent.
		isRecent = HasRecentTitle() && !string.Equals( countryName.Trim(), GetRegionName().Trim(), StringComparison.OrdinalIgnoreCase );
		// The null-forgiving operator holds because IsRecent implies a recent title was given.
		recentDisplay = IsRecent() ? recentTitle! : GetDisplayName();
		badgeLabel = badgeText;
		this.tierLabel = tierLabel;
		this.selectedMark = selectedMark;
		// The command captures this instance, so the connect callback always receives the location
		// that owns the command.
		connectCommand = new RelayCommand( () => onConnect( this ) );
	}

	public int GetServerId() => serverId;
	public string GetCountryCode() => countryCode;
	public string GetCountryName() => countryName;
	public string GetSelectedMark() => selectedMark;

	/// <summary>True when the location has a non-empty selected mark.</summary>
	public bool HasSelectedMark() => GetSelectedMark().Length > 0;

	public bool HasRecentTitle() => hasRecentTitle;

	/// <summary>True when a recent title is set and the country name differs from the region name.</summary>
	public bool IsRecent() => isRecent;

	public string GetRegionName() => regionName;
	public string GetDisplayName() => displayName;

	/// <summary>The recent title when the location is recent, otherwise its display name.</summary>
	public string GetRecentDisplay() => recentDisplay;

	public string? BadgeLabel => badgeLabel;

	public bool HasBadgeLabel() => BadgeLabel != null;

	public string GetTierLabel() => tierLabel;

	public IRelayCommand GetConnectCommand() => connectCommand;
}
