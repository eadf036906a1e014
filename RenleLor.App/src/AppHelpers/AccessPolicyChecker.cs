/*
 * Decides whether an access request is allowed by passing its runtime directory and TAP adapter
 * component identifier to the injected TrayIconHost's Show method and returning that result.
 */
using System;

namespace AppHelpers;

internal sealed class AccessPolicyChecker : AccessRuleBase
{
    private readonly TrayIconHost _probeService;

    public AccessPolicyChecker(TrayIconHost probeService)
    {
        _probeService = probeService ?? throw new ArgumentNullException(nameof(probeService));
    }

    public bool IsAllowed(AccessRequest request)
    {
        ArgumentNullException.ThrowIfNull(request);
        return _probeService.Show(request.RuntimeDirectory, request.TapAdapterComponentIdentifier);
    }
}
