using Accounts;

namespace Caching;

/// <summary>
/// Matches nothing, so filtering with it lets no notice through.
/// </summary>
public sealed class NullNoticeFilter : IFilter
{
    public static NullNoticeFilter Instance { get; } = new NullNoticeFilter();

    public bool Matches(Notice notice)
    {
        return false;
    }
}
