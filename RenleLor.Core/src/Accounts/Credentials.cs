namespace Accounts;

/// <summary>
/// A custom server endpoint: an IPv4 address and an optional port.
/// </summary>
public sealed record Credentials(string Host, int? Port);
