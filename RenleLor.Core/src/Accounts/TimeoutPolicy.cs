using App.Metadata;

namespace Accounts;

/// <summary>
/// Runs the connect, read and close steps, each under its own timeout, and always
/// runs the cleanup action afterwards. Step failures and timeouts are swallowed.
/// </summary>
public sealed class TimeoutPolicy
{
    public TimeSpan ConnectTimeout { get; init; } = TimeSpan.FromSeconds(3);

    public TimeSpan ReadTimeout { get; init; } = TimeSpan.FromSeconds(2);

    public TimeSpan CloseTimeout { get; init; } = TimeSpan.FromSeconds(3);

    /// <summary>
    /// Steps run in order; a failed or timed-out step does not stop the next one, and the call
    /// returns normally even when every step fails.
    /// </summary>
    public async Task RunSequence(Func<Task> first, Func<Task> second, Func<Task> third, Action onFinally)
    {
        ArgumentNullException.ThrowIfNull(first, StringResources.CachedString775());
        ArgumentNullException.ThrowIfNull(second, StringResources.CachedString776());
        ArgumentNullException.ThrowIfNull(third, StringResources.CachedString777());
        ArgumentNullException.ThrowIfNull(onFinally, StringResources.CachedString778());

        try
        {
            await RunWithTimeoutAsync(first, ConnectTimeout);
            await RunWithTimeoutAsync(second, ReadTimeout);
            await RunWithTimeoutAsync(third, CloseTimeout);
        }
        finally
        {
            try
            {
                // Runs even if a step throws; its own exceptions are dropped so cleanup never
                // fails the sequence.
                onFinally();
            }
            catch (Exception)
            {
            }
        }
    }

    private static async Task RunWithTimeoutAsync(Func<Task> operation, TimeSpan timeout)
    {
        try
        {
            // WaitAsync only stops waiting at the timeout; the operation itself keeps running and
            // its later failure goes unobserved.
            await operation().WaitAsync(timeout);
        }
        catch (Exception)
        {
        }
    }
}
