/*
 * Declares how a client talks to the service: account and session calls keyed by a SessionToken,
 * country and catalog lookups in a given language, status and traffic polling, and connect and
 * disconnect. CurrentSnapshot, Version, SupportedModes, State and ActiveSession expose the latest
 * known values. Two members have default bodies, so implementers may leave them out.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading;
using System.Threading.Tasks;
using App.Metadata;
using App.Models;
using RenleLor.Core.Ipc;

namespace App.Serialization;

/// <summary>
/// The client-side surface of the service connection. Implementers raise PropertyChanged when
/// snapshot, version or supported modes change.
/// </summary>
public interface FeatureAccess : INotifyPropertyChanged
{
    ClientStatus CurrentSnapshot { get; }
    long Version { get; }
    IReadOnlyList<string> SupportedModes { get; }

    Task EndSessionAsync(SessionToken session, CancellationToken cancellationToken = default);
    /// <summary>
    /// By default this completes at once and does nothing, so awaiting it is always possible.
    /// </summary>
    Task SyncAccountAsync(SessionToken session, string language, CancellationToken cancellationToken = default) => Task.CompletedTask;
    Task<IReadOnlyList<Country>> GetCountriesAsync(SessionToken session, string language, CancellationToken cancellationToken = default);
    /// <summary>
    /// By default this returns a faulted task instead of throwing, so the IpcException, whose code
    /// is also in AllErrorCodes, surfaces only when the task is awaited.
    /// </summary>
    Task<ProductCatalog> GetCatalogAsync(SessionToken session, string language, CancellationToken cancellationToken = default) => Task.FromException<ProductCatalog>(new IpcException(StringResources.CachedString654()));
    Task<ClientStatus> GetSnapshotAsync(CancellationToken cancellationToken = default);
    Task<TrafficStats> GetTrafficAsync(CancellationToken cancellationToken = default);
    void CancelConnection();

    ClientState State { get; }
    ActiveSession? ActiveSession { get; }

    Task<LoginResult> SignInAsync(string account, string password, CancellationToken cancellationToken = default);
    Task<AuthResult> SignInAsGuestAsync(CancellationToken cancellationToken = default);
    Task<SessionInfo> RefreshSessionAsync(SessionToken session, CancellationToken cancellationToken = default);
    Task<ConnectResponse> ConnectAsync(ConnectRequest request, CancellationToken cancellationToken = default);
    Task<ConnectResponse> DisconnectAsync(CancellationToken cancellationToken = default);
}
