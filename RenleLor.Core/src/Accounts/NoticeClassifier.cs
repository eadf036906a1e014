/*
 * Decides which connection notice, if any, a new client status warrants by comparing it with the
 * previous snapshot, and returns the updated snapshot alongside. NoticeCoordinator passes in its
 * stored snapshot and keeps the one returned.
 */
using System;
using App.Metadata;
using App.Models;
using RenleLor.Core.ViewModels;

namespace Accounts;

public static class NoticeClassifier
{
    public static (NoticeKind, NoticeSnapshot) Classify(NoticeSnapshot previous, ClientStatus status, TunnelCommand command, bool suppressed)
    {
        ArgumentNullException.ThrowIfNull(status, StringResources.CachedString200());
        bool disconnecting = command == TunnelCommand.Disconnect;

        // The first status only records whether it is connected, plus its line as the session id.
        // It never raises a notice.
        if (!previous.HasSnapshot)
        {
            bool connected = status.State == StringResources.CachedString8();
            return (NoticeKind.None, new NoticeSnapshot(true, connected, connected ? status.Line : 0, false));
        }

        NoticeKind kind = NoticeKind.None;
        NoticeSnapshot next = previous;
        string state = status.State;
        if (state == StringResources.CachedString8())
        {
            // A reconnect after a shown loss, or onto a different line, counts as newly connected.
            if (!previous.IsConnected || previous.LossShown || previous.SessionId != status.Line)
            {
                kind = NoticeKind.Connected;
            }
            next = new NoticeSnapshot(true, true, status.Line, false);
        }
        else if (state == StringResources.CachedString112())
        {
            // A requested disconnect is not reported as a loss. Marking LossShown keeps a later
            // stop from reporting the same loss again.
            if (previous.IsConnected && !previous.LossShown && !disconnecting)
            {
                kind = NoticeKind.Lost;
                next = previous with { LossShown = true };
            }
        }
        else if (state == StringResources.CachedString17())
        {
            if (previous.IsConnected || previous.LossShown)
            {
                // Stopping with an error reads as a loss unless one was already marked or a
                // disconnect was requested. Stopping without an error, or during a disconnect, is
                // a plain disconnect.
                kind = status.Error.Length > 0 && !disconnecting
                    ? (previous.LossShown ? NoticeKind.None : NoticeKind.Lost)
                    : NoticeKind.Disconnected;
                next = new NoticeSnapshot(true, false, 0, false);
            }
        }

        // Suppression hides the kind, but the snapshot still advances.
        return (suppressed ? NoticeKind.None : kind, next);
    }
}
