using System.Collections.Generic;
using App.Metadata;

namespace App.Serialization;

/// <summary>
/// Connection state names as they appear in ClientStatus.State.
/// </summary>
public static class ConnectionStates
{
    public const string IdleState = "idle";
    public const string AuthorizingState = "authorizing";
    public const string ConfiguringState = "configuring";
    public const string RecoveringState = "recovering";
    public const string StartingState = "starting";
    public const string ConnectedState = "connected";
    public const string DisconnectingState = "disconnecting";

    /// <summary>
    /// ClientStatus.Validate rejects any State not in this list. ClientStatus.Default takes its
    /// State from the same resource as the first entry.
    /// </summary>
    private static readonly IReadOnlyList<string> allStates = [
        StringResources.CachedString17(),
        StringResources.CachedString9(),
        StringResources.CachedString10(),
        StringResources.CachedString11(),
        StringResources.CachedString8(),
        StringResources.CachedString112(),
        StringResources.CachedString12(),
        ];

    public static IReadOnlyList<string> AllStates => allStates;
}
