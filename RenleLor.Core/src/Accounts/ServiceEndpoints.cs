using App.Metadata;

namespace Accounts;

/// <summary>
/// Fixed service addresses, parsed once at type load; an invalid string makes the first access
/// throw TypeInitializationException.
/// </summary>
public static class ServiceEndpoints
{
    public static Uri AccountEndpoint { get; } = new Uri(StringResources.CachedString519());

    public static Uri StatusEndpoint { get; } = new Uri(StringResources.CachedString520());

    public static Uri SupportEndpoint { get; } = new Uri(StringResources.CachedString521());

    public static Uri UpdateEndpoint { get; } = new Uri(StringResources.CachedString522());

    public static Uri ReportEndpoint { get; } = new Uri(StringResources.CachedString523());
}
