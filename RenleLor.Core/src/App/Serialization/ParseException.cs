using System;
using App.Metadata;

namespace App.Serialization;

/// <summary>
/// Raised when a received value fails validation, such as in ClientStatus.Validate.
/// </summary>
public sealed class ParseException : Exception
{
    public ParseException(string message) : base(StringResources.CachedString678() + message)
    {
    }
}
