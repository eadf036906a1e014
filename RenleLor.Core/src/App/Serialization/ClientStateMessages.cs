/*
 * Maps a ClientState to a client error code: the three ClientErrorCodes resources or the first
 * AllErrorCodes resource, and null for every other state.
 */
using App.Metadata;
using RenleLor.Core.Ipc;

namespace App.Serialization;

public static class ClientStateMessages
{
    public static string Describe(ClientState state) => state switch
    {
        ClientState.ServiceMissing => StringResources.CachedString675(),
        ClientState.NotTrusted => StringResources.CachedString676(),
        ClientState.VersionMismatch => StringResources.CachedString171(),
        ClientState.Reconnecting => StringResources.CachedString13(),
        _ => null
    };
}
