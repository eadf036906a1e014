/*
 * Declares the states a client connection can be in; unset values default to Connecting.
 */
namespace RenleLor.Core.Ipc
{
    public enum ClientState
    {
        Connecting,
        Ready,
        ServiceMissing,
        NotTrusted,
        VersionMismatch,
        Reconnecting,
    }
}
