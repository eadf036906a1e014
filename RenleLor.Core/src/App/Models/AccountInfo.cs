using System.Text.Json.Serialization;
using RenleLor.Core.Storage;

namespace App.Models;

/// <summary>
/// The signed-in account as saved between runs. A guest account keeps the code it signs in with.
/// </summary>
public sealed record AccountInfo
{
    public long Id { get; init; }

    public string Key { get; init; } = string.Empty;

    public SessionKind Kind { get; init; }

    public string DisplayName { get; init; } = string.Empty;

    public string? GuestCode { get; init; }

    /// <summary>
    /// The session credential sent with every account request.
    /// </summary>
    [JsonIgnore] public SessionToken Credentials => new() { UserId = Id, Token = Key };

    /// <summary>
    /// Neither the key nor the guest code is printed.
    /// </summary>
    public override string ToString() => Id.ToString(System.Globalization.CultureInfo.InvariantCulture);
}
