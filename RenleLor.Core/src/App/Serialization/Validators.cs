using System.Net;
using System.Net.Sockets;

namespace App.Serialization;

/// <summary>
/// Enforces the protocol ranges and validates wire values at the process boundary.
/// </summary>
internal static class Validators
{
    /// <summary>
    /// This is 2^53 - 1, the largest integer a double holds exactly.
    /// </summary>
    public const long MaxSafeInteger = 9007199254740991L;

    /// <summary>
    /// Reports whether <paramref name="text"/> is a canonical IPv4 unicast address outside the
    /// loopback and link-local ranges.
    /// </summary>
    public static bool IsRoutableIPv4Address(string text)
    {
        // The round-trip comparison rejects forms that parse but are not canonical. For example,
        // "10.1" parses as 10.0.0.1.
        if (!IPAddress.TryParse(text, out IPAddress? address) || address.AddressFamily != AddressFamily.InterNetwork || address.ToString() != text)
        {
            return false;
        }

        byte[] bytes = address.GetAddressBytes();
        byte first = bytes[0];

        // This excludes 0.x.x.x, everything from 224 up, loopback 127/8 and link-local 169.254/16.
        // Private ranges such as 10/8 pass.
        return first > 0 && first < 224 && first != 127 && (bytes[0] != 169 || bytes[1] != 254);
    }

    /// <summary>Throws when <paramref name="number"/> is outside the inclusive numeric range.</summary>
    public static void RequireInRange(long number, long minimum, long maximum, string message)
    {
        if (number < minimum || number > maximum)
        {
            throw new ParseException(message);
        }
    }

    /// <summary>Throws when the counted string length is outside the inclusive range.</summary>
    public static void RequireLengthInRange(string? value, int minimum, int maximum, string message)
    {
        if (value == null)
        {
            throw new ParseException(message);
        }

        // The length counts text elements, so an emoji stored as a surrogate pair counts as 1
        // against the range, not 2.
        int length = CountTextElements(value);
        if (length < minimum || length > maximum)
        {
            throw new ParseException(message);
        }
    }

    /// <summary>Throws when the value is not one of the permitted exact values.</summary>
    public static void RequireOneOf(string? value, IReadOnlyList<string> allowed, string message)
    {
        // The comparison is ordinal, so case and culture are not folded.
        if (value == null || !allowed.Contains(value, StringComparer.Ordinal))
        {
            throw new ParseException(message);
        }
    }

    /// <summary>Throws when any character of the value is outside the printable ASCII range 0x21-0x7E.</summary>
    public static void RequireVisibleAsciiText(string? value, string message)
    {
        // The length cap counts UTF-16 chars, and an empty string is rejected.
        if (value == null || value.Length < 1 || value.Length > 4096)
        {
            throw new ParseException(message);
        }

        foreach (char character in value)
        {
            if (character < 0x21 || character > 0x7E)
            {
                throw new ParseException(message);
            }
        }
    }

    /// <summary>Throws unless <paramref name="value"/> is a two-letter lowercase code.</summary>
    public static void RequireTwoLetterCode(string? value, string message)
    {
        if (!IsTwoLetterCode(value))
        {
            throw new ParseException(message);
        }
    }

    /// <summary>Reports whether <paramref name="code"/> consists of exactly two lowercase ASCII letters.</summary>
    public static bool IsTwoLetterCode(string? code)
    {
        // Uppercase letters are rejected.
        return code != null && code.Length == 2 && code[0] >= 'a' && code[0] <= 'z' && code[1] >= 'a' && code[1] <= 'z';
    }

    /// <summary>Returns the non-null object or throws.</summary>
    public static T RequireNotNull<T>(T? value, string message) where T : class
    {
        T? result = value;
        if (result == null)
        {
            throw new ParseException(message);
        }

        return result;
    }

    /// <summary>Counts characters, treating a surrogate pair as one character.</summary>
    public static int CountTextElements(string text)
    {
        int count = 0;
        for (int index = 0; index < text.Length; index++)
        {
            // An unpaired surrogate counts as one character on its own.
            if (char.IsHighSurrogate(text[index]) && index + 1 < text.Length && char.IsLowSurrogate(text[index + 1]))
            {
                index++;
            }

            count++;
        }

        return count;
    }
}
