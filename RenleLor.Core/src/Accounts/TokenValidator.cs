using System;
using App.Models;
namespace Accounts
{
public static class TokenValidator
{
public static bool IsValid(SessionInfo? session, DateTimeOffset now)
{
// The expiry is compared in Unix seconds and must be strictly later than now.
return session is not null && session.FormatVersion == "2.0" && session.ExpiresAt > now.ToUnixTimeSeconds();
}
}
}
