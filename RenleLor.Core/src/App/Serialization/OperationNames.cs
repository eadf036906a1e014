/*
 * Names of the requests sent to the service, as constants for use in source and as AllOperations,
 * which holds ten values read from StringResources when the class initializes. HelloOperation is
 * the only constant without a dotted area prefix; the others group under account, catalog and vpn.
 */
using System.Collections.Generic;
using App.Metadata;

namespace App.Serialization;

public static class OperationNames
{
    public const string HelloOperation = "hello";
    public const string Login = "account.login";
    public const string Status = "account.status";
    public const string Regions = "catalog.regions";
    public const string VpnStatus = "vpn.status";
    public const string VpnDisconnect = "vpn.disconnect";
    public const string Guest = "account.guest";
    public const string Logout = "account.logout";
    public const string Products = "catalog.products";
    public const string VpnConnect = "vpn.connect";

    /// <summary>
    /// The order matters only to callers that index into the list, since membership tests ignore
    /// it.
    /// </summary>
    private static readonly IReadOnlyList<string> allOperations = [
        StringResources.CachedString682(),
        StringResources.CachedString683(),
        StringResources.CachedString684(),
        StringResources.CachedString685(),
        StringResources.CachedString686(),
        StringResources.CachedString687(),
        StringResources.CachedString688(),
        StringResources.CachedString689(),
        StringResources.CachedString690(),
        StringResources.CachedString691(),
        ];

    public static IReadOnlyList<string> AllOperations => allOperations;
}
