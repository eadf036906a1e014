using Accounts;

namespace Caching;

public sealed class SystemClock : ILease
{
    /// <summary>
    /// Expiry is always the current time, so the lease reads as already due.
    /// </summary>
    public DateTimeOffset Expiry => DateTimeOffset.UtcNow;

    public Task RenewAsync(TimeSpan delay)
    {
        return Task.Delay(delay);
    }
}
