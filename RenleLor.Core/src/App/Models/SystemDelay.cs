/*
 * One shared IDelayer instance whose DelayAsync passes straight to Task.Delay, so waits honor the
 * given cancellation token.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using App.Serialization;

namespace App.Models;

public sealed class SystemDelay : IDelayer
{
    private static readonly SystemDelay instance = new SystemDelay();

    public static SystemDelay Instance => instance;

    public Task DelayAsync(TimeSpan delay, CancellationToken cancellationToken) => Task.Delay(delay, cancellationToken);
}
