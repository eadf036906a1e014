/*
 * Builds and checks HTTPS request URIs against a fixed host allow-list. TryCreateSafeUri is the
 * gate for any text and calls IsAllowedHost for the host. BuildRequestUri runs that gate on the
 * root, rebuilds the query without ignored keys and with three appended pairs, then runs the gate
 * again on the result. It returns FallbackUri whenever a check fails.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Linq;
using App.Metadata;

namespace App.Serialization
{
    /// <summary>Builds and validates the HTTPS request URIs used by the client.</summary>
    public static class HttpsUris
    {
        public const string ClientTag = "peervpn";

        /// <summary>
        /// This limit applies both to the input text and to the finished URI from BuildRequestUri.
        /// </summary>
        public const int MaxUrlLength = 2048;

        /// <summary>
        /// IsIgnoredQueryPair matches these keys after unescaping and trimming, and compares them
        /// case-insensitively.
        /// </summary>
        private static readonly IReadOnlyList<string> ignoredQueryKeys = [StringResources.CachedString533(), StringResources.CachedString534(), StringResources.CachedString535()];
        private static readonly Uri fallbackUri = new(StringResources.CachedString536());
        private static readonly IReadOnlyList<string> allowedDomainSuffixes = [StringResources.CachedString537()];
        private const long MaxVersion = Validators.MaxSafeInteger;

        public static IReadOnlyList<string> IgnoredQueryKeys { get => ignoredQueryKeys; }

        public static Uri FallbackUri { get => fallbackUri; }

        public static IReadOnlyList<string> AllowedDomainSuffixes { get => allowedDomainSuffixes; }

        /// <summary>Appends the version and description query pairs to a validated root URI, dropping ignored keys. Invalid inputs yield <see cref="FallbackUri"/>.</summary>
        public static Uri BuildRequestUri(string text, long version, string description)
        {
            if (version < 1 || version > MaxVersion || !IsValidDescription(description) || !TryCreateSafeUri(text, out Uri root))
                return FallbackUri;

            // Uri.Query includes the leading '?', which is dropped here. A query of just '?', or
            // no query at all, yields CachedString23.
            string existing = root.Query.Length > 1 ? root.Query[1..] : StringResources.CachedString23();
            List<string> pairs = [];
            foreach (string pair in existing.Split('&'))
            {
                // Empty segments, such as those from '&&' or a trailing '&', are dropped.
                if (pair.Length == 0 || IsIgnoredQueryPair(pair))
                    continue;
                pairs.Add(pair);
            }

            // The invariant culture keeps the version as plain ASCII digits whatever the current
            // culture is.
            pairs.Add(StringResources.CachedString527() + version.ToString(CultureInfo.InvariantCulture));
            pairs.Add(StringResources.CachedString528() + Uri.EscapeDataString(description));
            pairs.Add(StringResources.CachedString529() + Uri.EscapeDataString(StringResources.CachedString530()));

            // A port of -1 tells UriBuilder to omit the port, so the default HTTPS port applies.
            Uri built = new UriBuilder(root) { Query = string.Join(StringResources.CachedString531(), pairs), Port = -1 }.Uri;
            // The rebuilt URI is checked again because the appended pairs can push it past
            // MaxUrlLength.
            return built.AbsoluteUri.Length <= MaxUrlLength && TryCreateSafeUri(built.AbsoluteUri, out _) ? built : FallbackUri;
        }

        /// <summary>Accepts only <c>https://host[/path][?query]</c> on the default port with an allowed host.</summary>
        public static bool TryCreateSafeUri(string text, [NotNullWhen(true)] out Uri uri)
        {
            uri = null;
            if (string.IsNullOrEmpty(text) || text.Length > MaxUrlLength)
                return false;
            // Checking characters before Uri.TryCreate rejects backslashes, spaces and non-ASCII
            // text before Uri can convert or escape them.
            foreach (char c in text)
            {
                if (c is <= ' ' or > '~' or '\\') // No spaces, control characters, non-ASCII characters or backslashes.
                    return false;
            }

            // IP literals fail the Dns host-type test. User info, a non-default port or a fragment
            // also fail it.
            if (!Uri.TryCreate(text, UriKind.Absolute, out Uri u) || u.Scheme != Uri.UriSchemeHttps || u.UserInfo.Length != 0 || !u.IsDefaultPort || u.Fragment.Length != 0 || u.HostNameType != UriHostNameType.Dns || !IsAllowedHost(u.IdnHost))
                return false;
            uri = u;
            return true;
        }

        /// <summary>Rejects empty hosts, trailing dots and malformed labels; otherwise accepts an exact or subdomain match against an allowed suffix.</summary>
        public static bool IsAllowedHost(string host)
        {
            // A trailing dot is refused up front. Empty labels, such as those from '..' or a
            // leading dot, fail in the label loop.
            if (string.IsNullOrEmpty(host) || host.EndsWith('.'))
                return false;
            string lowerHost = host.ToLowerInvariant();
            foreach (string label in lowerHost.Split('.'))
            {
                // Each label must be non-empty, must not start with the CachedString532 prefix,
                // and may contain only lowercase letters, digits and hyphens.
                if (label.Length != 0 && !label.StartsWith(StringResources.CachedString532(), StringComparison.Ordinal) && label.All(c => c is >= 'a' and <= 'z' or >= '0' and <= '9' or '-'))
                    continue;
                return false;
            }

            foreach (string root in AllowedDomainSuffixes)
            {
                // The lowercased host is compared ordinally with each allowed root, either as an
                // exact match or as a suffix preceded by CachedString437.
                if (lowerHost == root || lowerHost.EndsWith(StringResources.CachedString437() + root, StringComparison.Ordinal))
                    return true;
            }
            return false;
        }

        private static bool IsValidDescription(string description) => description is { Length: >= 1 and <= 64 } && description.All(c => c is >= '!' and <= '~'); // 1 to 64 printable ASCII characters.

        private static bool IsIgnoredQueryPair(string pair)
        {
            int separator = pair.IndexOf('=');
            string name = separator < 0 ? pair : pair[..separator];
            string decoded;
            try
            {
                // A '+' is read as a space before unescaping, as in form encoding. If unescaping
                // throws, the raw name is compared instead.
                decoded = Uri.UnescapeDataString(name.Replace('+', ' '));
            }
            catch (UriFormatException)
            {
                decoded = name;
            }

            // For example, if x were an ignored key, the pair '+X+=1' would decode to ' X ', trim
            // to 'X', and match it case-insensitively.
            return IgnoredQueryKeys.Contains(decoded.Trim(), StringComparer.OrdinalIgnoreCase);
        }
    }
}
