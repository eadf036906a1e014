using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;

namespace Accounts
{
    public interface IDataSource
    {
        Task<Credentials?> FetchAsync();
        void Refresh();

        /// <summary>
        /// The endpoint last loaded or saved; null until loaded or when none is saved.
        /// </summary>
        Credentials? Current { get; }

        void Save(Credentials credentials);
    }

    public interface IVisitor
    {
        void Visit(ExecutableCommand command);
    }

    /// <summary>
    /// Now is an absolute offset time, so comparisons with it do not depend on local time zone.
    /// </summary>
    public interface ILease
    {
        DateTimeOffset Now { get; }

        Task DelayAsync(TimeSpan duration);
    }

    public interface INavigator
    {
        void Navigate(Uri uri);
    }

    public interface IFilter
    {
        bool Matches(Notice notice);
    }

    /// <summary>
    /// The stored start-up entry: its launch command and the approval value that goes with it.
    /// </summary>
    public interface ISecureStore
    {
        string? GetLauncherPath();
        void SetLauncherPath(string command);
        void RemoveLauncherPath();
        byte[]? GetApprovalState();
        void ClearApprovalState();
    }

    public interface IRunnable
    {
        void Run();
        Task RunAsync();
    }

    internal interface INamedItem
    {
        string DisplayName { get; }
        string Describe { get; }
    }

    public interface IToggleable
    {
        bool IsEnabled { get; }
        bool Probe();
        bool SetEnabled(bool enabled);
        void Reset();
    }

    public interface ILocalizer
    {
        string Label { get; set; }
        string? Translate(string key);
        /// <summary>
        /// Values are passed as a params array, so calling with none yields an empty array rather
        /// than null.
        /// </summary>
        string Format(string key, params object[] values);
    }

    public interface IValueHolder
    {
        AccountState GetValue();
        void SetValue(AccountState value);
    }
}
namespace App.Serialization
{
    public interface IStreamOpener
    {
        /// <summary>
        /// The returned handle is async-disposable; callers own it and must dispose it to release
        /// Content.
        /// </summary>
        Task<IStreamHandle> OpenAsync(CancellationToken cancellationToken);
    }

    public interface IStreamCounters
    {
        /// <summary>
        /// Process and session ids are unsigned, as Windows reports them.
        /// </summary>
        uint ServiceProcessId { get; }
        bool IsOwnedBySystem();
        uint GetServerSessionId();
        uint GetServerProcessId();
        uint GetRunningServiceProcessId();
    }

    public interface IDelayer
    {
        /// <summary>
        /// Cancellation ends the wait early; with standard Task.Delay semantics that surfaces as a
        /// cancelled task.
        /// </summary>
        Task DelayAsync(TimeSpan delay, CancellationToken cancellationToken);
    }

    public interface IStreamHandle : IAsyncDisposable
    {
        Stream Content { get; }

        IStreamCounters ServerInfo { get; }
    }

    public interface IShutdown
    {
        void Validate();
    }
}
