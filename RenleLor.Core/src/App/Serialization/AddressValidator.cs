/*
 * Checks user-entered IPv4 text and port numbers. IsRoutableIPv4 parses the text with TryParseIPv4
 * into a 32-bit value and then rejects excluded ranges. IsValidEndpoint and TryNormalizeAddress
 * build on it, while TryParsePort and IsValidPort handle the optional port. No member keeps state
 * between calls.
 */
using App.Metadata;

namespace App.Serialization
{
    /// <summary>Validates dotted-decimal IPv4 addresses and TCP/UDP port numbers entered by the user.</summary>
    public static class AddressValidator
    {
        /// <summary>
        /// This is the length of the longest dotted form: four three-digit octets and three dots.
        /// </summary>
        public const int MaxIPv4Length = 15;

        public const int MaxPortLength = 5;

        private const uint ReservedSubnet = 0x0A80E174u;

        /// <summary>
        /// The mask clears the two low bits, so the final test in IsRoutableIPv4 matches a block of
        /// four consecutive addresses starting at ReservedSubnet.
        /// </summary>
        private const uint ReservedSubnetMask = 0xFFFFFFFCu;

        /// <summary>True for a well-formed IPv4 address that is not unspecified, loopback, link-local, multicast/reserved or inside the reserved subnet.</summary>
        public static bool IsRoutableIPv4(string text)
        {
            if (!TryParseIPv4(text, out uint address))
                return false;

            uint first = address >> 24;
            uint second = (address >> 16) & 0xFFu;
            // This refuses a first octet of 0 or 127, the 169.254 prefix, and every first octet
            // from 224 up.
            if (first == 0 || first == 127 || (first == 169 && second == 254) || first >= 224)
                return false;
            return (address & ReservedSubnetMask) != ReservedSubnet;
        }

        public static bool IsValidPort(int port) => port >= 1 && port <= 65535;

        public static bool IsValidEndpoint(Endpoint endpoint)
        {
            if (endpoint is null || !IsRoutableIPv4(endpoint.Host))
                return false;
            // An endpoint without a port is accepted, but a port that is present must lie in 1 to
            // 65535.
            return !endpoint.Port.HasValue || IsValidPort(endpoint.Port.Value);
        }

        public static bool TryNormalizeAddress(string text, out string address)
        {
            string trimmed = text?.Trim() ?? StringResources.CachedString23();
            address = IsRoutableIPv4(trimmed) ? trimmed : StringResources.CachedString23();
            // When the text is not routable, address is set to CachedString23, and the result then
            // depends only on that string's length.
            return address.Length > 0;
        }

        /// <summary>Parses an optional port. Empty input succeeds with no port; leading zeros and non-digits are rejected.</summary>
        public static bool TryParsePort(string text, out int? port)
        {
            port = null;
            string trimmed = text?.Trim() ?? StringResources.CachedString23();
            if (trimmed.Length == 0)
                return true;
            // Five digits at most keeps the value far from int overflow, and 65536 to 99999 fail
            // the later range check. A leading zero rejects both '0' and padded forms like '080'.
            if (trimmed.Length > MaxPortLength || trimmed[0] == '0')
                return false;

            int value = 0;
            foreach (char c in trimmed)
            {
                if (c is < '0' or > '9')
                    return false;
                value = value * 10 + (c - '0');
            }

            if (!IsValidPort(value))
                return false;
            port = value;
            return true;
        }

        private static bool TryParseIPv4(string text, out uint address)
        {
            address = 0;
            // Seven characters is the shortest possible form, with one digit per octet and three
            // dots.
            if (text is null || text.Length < 7 || text.Length > MaxIPv4Length)
                return false;

            int octets = 0;
            int index = 0;
            while (true)
            {
                int start = index;
                int octet = 0;
                while (index < text.Length && text[index] is >= '0' and <= '9')
                {
                    octet = octet * 10 + (text[index] - '0');
                    index++;
                }

                int digits = index - start;
                // Each octet needs 1 to 3 digits, with no leading zero unless it is the single
                // digit 0, and a value of at most 255.
                if (digits == 0 || digits > 3 || (digits > 1 && text[start] == '0') || octet > 255)
                    return false;

                address = (address << 8) | (uint)octet;
                octets++;
                if (index == text.Length)
                    return octets == 4;
                // A dot after the fourth octet, as in '1.2.3.4.', fails here, as does any other
                // separator. '1.2.3' fails instead at the end of the text, with three octets.
                if (text[index] != '.' || octets == 4)
                    return false;
                index++;
            }
        }
    }
}
