using Accounts;

namespace Caching;

public sealed class SystemClock : ILease
{
    public DateTimeOffset Now => DateTimeOffset.UtcNow;

    public Task DelayAsync(TimeSpan delay)
    {
        return Task.Delay(delay);
    }
}
