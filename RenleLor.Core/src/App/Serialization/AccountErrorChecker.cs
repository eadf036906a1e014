/*
 * Holds the error codes that the service and client exchange, and checks code strings. The dotted
 * constants name codes in source, while AllErrorCodes and ClientErrorCodes are read once from
 * StringResources when the class initializes. IsKnownCode tests membership in either list,
 * IsWellFormedCode checks only the dotted lower-case shape, and IsErrorCode tests an ordinal
 * prefix. ClientStatus.Validate runs IsWellFormedCode on a non-empty Error, so a status may carry
 * a code that is well formed yet in neither list.
 */
using System;
using System.Collections.Generic;
using App.Metadata;

namespace App.Serialization;

public static class AccountErrorChecker
{
    public const string IpcUnknownOp = "ipc.unknown_op";
    public const string IpcVersionCode = "ipc.version";
    public const string IpcHelloRequired = "ipc.hello_required";
    public const string ServiceInternal = "service.internal";
    public const string AuthForbidden = "auth.forbidden";
    public const string AuthTemporarilyForbidden = "auth.temporarily_forbidden";
    public const string AuthTooManyAttempts = "auth.too_many_attempts";
    public const string AuthCaptchaRequired = "auth.captcha_required";
    public const string AuthTokenInvalid = "auth.token_invalid";
    public const string AuthRegionUnsupported = "auth.region_unsupported";
    public const string NetNoReply = "net.no_reply";
    public const string ServerRefused = "server.refused";
    public const string BusyOtherUser = "busy.other_user";
    public const string AccountExpired = "account.expired";
    public const string PlanInvalid = "plan.invalid";
    public const string EngineStartFailed = "engine.start_failed";
    public const string EngineNoHandshake = "engine.no_handshake";
    public const string NetNoGateway = "net.no_gateway";
    public const string NetChanged = "net.changed";
    public const string ClientServiceMissing = "client.service_missing";
    public const string ClientDisconnected = "client.disconnected";
    public const string IpcBadRequest = "ipc.bad_request";
    public const string IpcBusy = "ipc.busy";
    public const string AuthBadCredentials = "auth.bad_credentials";
    public const string AuthTooFrequent = "auth.too_frequent";
    public const string AuthDeviceLimit = "auth.device_limit";
    public const string AuthGuestLimit = "auth.guest_limit";
    public const string AccountFlowExceeded = "account.flow_exceeded";
    public const string NetTls = "net.tls";
    public const string ServerBadReply = "server.bad_reply";
    public const string VpnNoLine = "vpn.no_line";
    public const string PlanUnavailable = "plan.unavailable";
    public const string EngineMissing = "engine.missing";
    public const string EngineNoAdapter = "engine.no_adapter";
    public const string EngineStopped = "engine.stopped";
    public const string NetConfigFailed = "net.config_failed";
    public const string NetCleanupFailed = "net.cleanup_failed";
    public const string ClientNotTrusted = "client.not_trusted";

    /// <summary>
    /// Typed as IReadOnlyList, so callers see no add or set members through the property.
    /// </summary>
    private static readonly IReadOnlyList<string> allErrorCodes = [
        StringResources.CachedString171(),
        StringResources.CachedString652(),
        StringResources.CachedString653(),
        StringResources.CachedString654(),
        StringResources.CachedString655(),
        StringResources.CachedString637(),
        StringResources.CachedString239(),
        StringResources.CachedString240(),
        StringResources.CachedString656(),
        StringResources.CachedString657(),
        StringResources.CachedString658(),
        StringResources.CachedString659(),
        StringResources.CachedString660(),
        StringResources.CachedString241(),
        StringResources.CachedString661(),
        StringResources.CachedString662(),
        StringResources.CachedString663(),
        StringResources.CachedString664(),
        StringResources.CachedString665(),
        StringResources.CachedString666(),
        StringResources.CachedString667(),
        StringResources.CachedString170(),
        StringResources.CachedString143(),
        StringResources.CachedString18(),
        StringResources.CachedString168(),
        StringResources.CachedString144(),
        StringResources.CachedString145(),
        StringResources.CachedString668(),
        StringResources.CachedString669(),
        StringResources.CachedString670(),
        StringResources.CachedString671(),
        StringResources.CachedString672(),
        StringResources.CachedString673(),
        StringResources.CachedString674(),
        StringResources.CachedString142(),
        ];

    public static IReadOnlyList<string> AllErrorCodes => allErrorCodes;

    /// <summary>
    /// ClientStateMessages.Describe returns these same three resources for ServiceMissing,
    /// NotTrusted and Reconnecting, so those messages belong to this list.
    /// </summary>
    private static readonly IReadOnlyList<string> clientErrorCodes = [StringResources.CachedString675(), StringResources.CachedString676(), StringResources.CachedString13()];

    public static IReadOnlyList<string> ClientErrorCodes => clientErrorCodes;

    /// <summary>A code from either published list.</summary>
    public static bool IsKnownCode(string? code) => code is not null && (allErrorCodes.Contains(code) || clientErrorCodes.Contains(code));

    /// <summary>
    /// Checks shape only, not membership. The argument must not be null, because Length is read
    /// first. For example, "net.tls" and "net.2x" pass, while "net.", ".net", "net..tls",
    /// "Net.tls", "1a.b" and "abc" fail.
    /// </summary>
    public static bool IsWellFormedCode(string code)
    {
        // Both bounds are inclusive: "a.b" is the shortest code that can pass, and 65 characters
        // or more fail.
        if (code.Length is < 3 or > 64) return false;
        // Starts true so that a leading dot fails, and is set again after each dot so that two
        // dots in a row fail.
        bool atSegmentStart = true;
        int segments = 1;
        for (int index = 0; index < code.Length; index++)
        {
            char ch = code[index];
            if (ch == '.')
            {
                if (atSegmentStart) return false;
                atSegmentStart = true;
                segments++;
                continue;
            }
            bool isDigitOrUnderscore = ch is (>= '0' and <= '9') or '_';
            bool isLower = ch is >= 'a' and <= 'z';
            // Lower-case letters pass anywhere. Digits and underscores pass anywhere except index
            // 0, so a code must begin with a letter, but a later segment may begin with a digit,
            // as in "net.2x". Upper case, '-' and any other character fail.
            if (!isLower && (!isDigitOrUnderscore || index <= 0)) return false;
            atSegmentStart = false;
        }
        // A trailing dot leaves atSegmentStart true and fails, and a code without a dot fails the
        // segment count.
        return !atSegmentStart && segments >= 2;
    }

    /// <summary>
    /// The ordinal comparison makes the prefix match exact and independent of culture. The argument
    /// must not be null.
    /// </summary>
    public static bool IsErrorCode(string code) => code.StartsWith(StringResources.CachedString651(), StringComparison.Ordinal);
}
