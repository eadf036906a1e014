/*
 * Turns client status changes into connection notices, delaying some loss notices and throttling
 * repeats. Each watched property change on the feature access reruns Evaluate, which skips
 * unchanged statuses, runs NoticeClassifier against the stored snapshot, and acts on the resulting
 * kind. A loss classified before the client has stopped waits for the show delay in a background
 * task. A loss classified on stop is shown at once. The delayed task and CancelPendingLoss share
 * the Loss state and a generation counter, so a later status can void a waiting loss. Show passes
 * each built notice through the filter and records the last delivered one to drop identical
 * repeats within the repeat interval.
 */
using System;
using System.ComponentModel;
using System.Threading.Tasks;
using App.Metadata;
using App.Models;
using App.Serialization;
using RenleLor.Core.Ipc;
using RenleLor.Core.ViewModels;

namespace Accounts;

public sealed class NoticeCoordinator : IDisposable
{
    private static readonly TimeSpan ShowDelay = TimeSpan.FromSeconds(3L);
    private static readonly TimeSpan RepeatInterval = TimeSpan.FromSeconds(60L);

    private readonly FeatureAccess _access;
    private readonly SessionViewModel _session;
    private readonly ILocalizer _localizer;
    private readonly ILease _clock;
    private readonly TunnelController _tunnels;
    private readonly IFilter _filter;
    private readonly Func<bool> _isSuppressed;
    private NoticeSnapshot _snapshot;
    private ClientStatus? _lastStatus;
    /// <summary>
    /// Tracks the delayed loss notice: Pending while waiting, Suppressed if the wait ended inside
    /// the repeat interval, and Shown once handed to Show.
    /// </summary>
    private Loss _loss;
    private int _lostSessionId;
    /// <summary>
    /// Bumped on every schedule and cancel. A delayed task acts only if the value it captured still
    /// matches.
    /// </summary>
    private int _generation;
    private DateTimeOffset? _lastLossShownAt;
    private (NoticeKind Kind, int SessionId, DateTimeOffset At)? _lastNotice;
    private bool _disposed;

    public static TimeSpan GetShowDelay => ShowDelay;

    public static TimeSpan GetRepeatInterval => RepeatInterval;

    public Task PendingTask { get; private set; } = Task.CompletedTask;

    public NoticeCoordinator(FeatureAccess access, SessionViewModel session, ILocalizer localizer, ILease clock,
        TunnelController tunnels, IFilter filter, Func<bool> isSuppressed)
    {
        _access = access ?? throw new ArgumentNullException(StringResources.CachedString178());
        _session = session ?? throw new ArgumentNullException(StringResources.CachedString179());
        _localizer = localizer ?? throw new ArgumentNullException(StringResources.CachedString180());
        _clock = clock ?? throw new ArgumentNullException(StringResources.CachedString181());
        _tunnels = tunnels ?? throw new ArgumentNullException(StringResources.CachedString182());
        _filter = filter ?? throw new ArgumentNullException(StringResources.CachedString183());
        _isSuppressed = isSuppressed ?? throw new ArgumentNullException(StringResources.CachedString184());
        access.PropertyChanged += OnAccessPropertyChanged;
        // Runs at once so a client that is already ready gets its first snapshot without waiting
        // for a property change.
        Evaluate();
    }

    public void Dispose()
    {
        if (_disposed)
        {
            return;
        }
        _disposed = true;
        // Bumping the generation here makes any waiting loss task exit without showing.
        CancelPendingLoss();
        _access.PropertyChanged -= OnAccessPropertyChanged;
    }

    /// <summary>
    /// The Lost text differs between immediate and delayed notices. Any other kind, including None,
    /// throws.
    /// </summary>
    public Notice BuildNotice(NoticeKind kind, int sessionId, bool immediate)
    {
        return kind switch
        {
            NoticeKind.Connected => new Notice(kind,
                LocalizerExtensions.Localize(_localizer, StringResources.CachedString185()),
                DescribeConnection(sessionId) + StringResources.CachedString186() + LocalizerExtensions.Localize(_localizer, StringResources.CachedString135())),
            NoticeKind.Disconnected => new Notice(kind,
                LocalizerExtensions.Localize(_localizer, StringResources.CachedString187()),
                LocalizerExtensions.Localize(_localizer, StringResources.CachedString188())),
            NoticeKind.Lost => new Notice(kind,
                LocalizerExtensions.Localize(_localizer, StringResources.CachedString189()),
                LocalizerExtensions.Localize(_localizer, immediate ? StringResources.CachedString191() : StringResources.CachedString190())),
            _ => throw new ArgumentOutOfRangeException(StringResources.CachedString192()),
        };
    }

    private void OnAccessPropertyChanged(object? sender, PropertyChangedEventArgs e)
    {
        string? name = e.PropertyName;
        if (name == StringResources.CachedString15() || name == StringResources.CachedString193())
        {
            Evaluate();
        }
    }

    private void Evaluate()
    {
        // Nothing is classified until the client is Ready, so earlier statuses never reach the
        // snapshot.
        if (_disposed || _access.State != ClientState.Ready)
        {
            return;
        }

        ClientStatus status = _access.CurrentSnapshot;
        // Repeated property changes carrying a status equal by == to the last one are ignored.
        if (status == _lastStatus)
        {
            return;
        }
        _lastStatus = status;

        bool suppressed = _isSuppressed();
        // A disconnect pending in the session overrides the tunnel's active command, so the
        // classifier treats it as requested.
        TunnelCommand command = _session.State.IsDisconnectPending ? TunnelCommand.Disconnect : _tunnels.ActiveCommand;
        // Captured before the snapshot is replaced, because a stop resets the session id to 0
        // while the lost session is still needed.
        int previousSessionId = _snapshot.SessionId;
        (NoticeKind kind, NoticeSnapshot next) = NoticeClassifier.Classify(_snapshot, status, command, suppressed);
        _snapshot = next;

        // While suppressed, the snapshot still advances, but any pending loss is dropped.
        if (suppressed)
        {
            CancelPendingLoss();
            return;
        }

        Loss loss = _loss;
        int lostSessionId = _lostSessionId;
        switch (kind)
        {
            case NoticeKind.Lost:
                if (status.State == StringResources.CachedString112())
                {
                    _loss = Loss.Pending;
                    _lostSessionId = previousSessionId;
                    // The pre-increment gives this task the newest generation. PendingTask exposes
                    // it so callers can await the delayed outcome.
                    PendingTask = ShowLossAfterDelayAsync(++_generation);
                    return;
                }
                CancelPendingLoss();
                Show(NoticeKind.Lost, previousSessionId, true);
                return;
            case NoticeKind.Connected:
                CancelPendingLoss();
                // A reconnect to the same line while a loss was pending or withheld stays silent,
                // because no loss notice was shown for it.
                if ((loss == Loss.Pending || loss == Loss.Suppressed) && status.Line == lostSessionId)
                {
                    return;
                }
                Show(NoticeKind.Connected, status.Line, false);
                return;
            case NoticeKind.Disconnected:
                CancelPendingLoss();
                Show(NoticeKind.Disconnected, 0, false);
                return;
            default:
                bool stopped = status.State == StringResources.CachedString17();
                // A stop that classifies as None (the snapshot already marked the loss) still
                // shows the pending or withheld loss immediately for the lost session.
                if (stopped && (loss == Loss.Pending || loss == Loss.Suppressed))
                {
                    CancelPendingLoss();
                    Show(NoticeKind.Lost, lostSessionId, true);
                    return;
                }
                if (stopped)
                {
                    CancelPendingLoss();
                }
                return;
        }
    }

    private async Task ShowLossAfterDelayAsync(int generation)
    {
        await _clock.DelayAsync(GetShowDelay);
        // After the delay, a cancel, a newer schedule, disposal or suppression makes the task end
        // quietly.
        if (_disposed || generation != _generation || _loss != Loss.Pending || _isSuppressed())
        {
            return;
        }
        // A loss shown within the repeat interval, e.g. 40 seconds ago against 60, marks this one
        // Suppressed instead. A later stop then shows it at once.
        if (_lastLossShownAt is { } shownAt && _clock.Now - shownAt < GetRepeatInterval)
        {
            _loss = Loss.Suppressed;
            return;
        }
        _loss = Loss.Shown;
        Show(NoticeKind.Lost, _lostSessionId, false);
    }

    private void CancelPendingLoss()
    {
        _loss = Loss.None;
        // Advancing the generation voids any waiting delayed task, even though that task keeps
        // running until its delay ends.
        _generation++;
    }

    private void Show(NoticeKind kind, int sessionId, bool immediate)
    {
        if (!_session.State.NotificationsEnabled)
        {
            return;
        }

        DateTimeOffset now = _clock.Now;
        // Drops a notice whose kind and session match the last delivered one when fewer than 60
        // seconds have passed.
        if (_lastNotice is { } last && last.Kind == kind && last.SessionId == sessionId && now - last.At < GetRepeatInterval)
        {
            return;
        }

        bool delivered;
        try
        {
            // A filter that throws counts as not delivered, so nothing is recorded.
            delivered = _filter.Matches(BuildNotice(kind, sessionId, immediate));
        }
        catch (Exception)
        {
            delivered = false;
        }
        if (!delivered)
        {
            return;
        }

        // Only delivered notices update the repeat timers. The loss timestamp feeds the
        // delayed-loss check.
        _lastNotice = (kind, sessionId, now);
        if (kind == NoticeKind.Lost)
        {
            _lastLossShownAt = now;
        }
    }

    private string DescribeConnection(int sessionId)
    {
        // When no connection matches the session id, a generic localized label is used instead.
        ProfileEntry? connection = _tunnels.FindConnectionById(sessionId);
        if (connection is not null)
        {
            return _localizer.Format(StringResources.CachedString121(),
                new object[] { LocalizerExtensions.LocalizeUpper(_localizer, connection.Name), connection.Country });
        }
        return LocalizerExtensions.Localize(_localizer, StringResources.CachedString165());
    }

    private enum Loss
    {
        None = 0,
        Pending = 1,
        Shown = 2,
        Suppressed = 3,
    }
}
