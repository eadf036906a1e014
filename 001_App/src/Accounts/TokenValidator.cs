using System;
using App.Models;
namespace Accounts
{
public static class TokenValidator
{
public static bool IsValid(SessionInfo? cfg, DateTimeOffset now)
{
// The expiry is compared in Unix seconds and must be strictly later than now.
return cfg is not null && cfg.V == "2.0" && cfg.ExpiresAt > now.ToUnixTimeSeconds();
}
}
}
