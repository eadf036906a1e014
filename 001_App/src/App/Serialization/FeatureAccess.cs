using System.Collections.Generic;
using System.ComponentModel;
using System.Threading;
using System.Threading.Tasks;
using App.Metadata;
using App.Models;

namespace App.Serialization;

/// <summary>
/// The client-side surface of the service connection. Implementers raise PropertyChanged when
/// snapshot, version or messages change.
/// </summary>
public interface FeatureAccess : INotifyPropertyChanged
{
    ClientStatus CurrentSnapshot { get; }
    long Version { get; }
    IReadOnlyList<string> Messages { get; }

    Task ConnectAsync(SessionToken session, CancellationToken cancellationToken = default);
    /// <summary>
    /// The default implementation does nothing and completes at once.
    /// </summary>
    Task SendAsync(SessionToken session, string value, CancellationToken cancellationToken = default) => Task.CompletedTask;
    Task<IReadOnlyList<Country>> QueryAsync(SessionToken session, string value, CancellationToken cancellationToken = default);
    /// <summary>
    /// The default returns a faulted task instead of throwing, so the IpcException surfaces when
    /// the caller awaits.
    /// </summary>
    Task<ProductCatalog> RequestAsync(SessionToken session, string value, CancellationToken cancellationToken = default) => Task.FromException<ProductCatalog>(new IpcException(StringResources.CachedString654()));
    Task<ClientStatus> GetSnapshotAsync(CancellationToken cancellationToken = default);
    Task<TrafficStats> GetTrafficAsync(CancellationToken cancellationToken = default);
    void Reset();
}
