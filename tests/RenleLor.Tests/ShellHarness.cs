using Accounts;
using RenleLor.Core.Services;
using RenleLor.Core.ViewModels;
using ServiceStandIn;

namespace RenleLor.Tests;

/// <summary>
/// The shell joined as the app joins it, over the link to the service stand-in, with the host's
/// pieces (browser, expiry dialog, toasts, start-up store) replaced by recorders.
/// </summary>
internal sealed class ShellHarness : IAsyncDisposable
{
    private readonly LinkHarness link;

    private ShellHarness(LinkHarness link, string directory)
    {
        this.link = link;
        Directory = directory;
        // Auto-property initialisers run before this constructor body, so the recorders handed to
        // the shell already exist.
        Shell = new ShellViewModel(link.Client, Navigator, Expiry, Notices, StartupStore, Exit, directory, "/opt/renlelor/RenleLor");
    }

    public string Directory { get; }

    public StandInService Service => link.Service;

    public App.Models.IpcClient Client => link.Client;

    public ShellViewModel Shell { get; }

    public RecordingNavigator Navigator { get; } = new();

    public ExpiryAnswers Expiry { get; } = new();

    public NoticeSink Notices { get; } = new();

    public MemoryStore StartupStore { get; } = new();

    public ExitRecorder Exit { get; } = new();

    /// <summary>A started shell; before runs first, for example to leave a profile as a previous run did.</summary>
    public static async Task<ShellHarness> StartAsync(Action<StandInService>? setup = null, Func<LinkHarness, string, Task>? before = null, string? directory = null)
    {
        var link = new LinkHarness(setup);
        await link.ReadyAsync();
        // Each harness gets its own directory from a fresh GUID, so parallel tests never share
        // files; DisposeAsync deletes it with everything in it.
        directory ??= Path.Combine(Path.GetTempPath(), "renlelor-tests-" + Guid.NewGuid().ToString("N"));
        // The before step runs after the link is ready but before the shell is built, so anything
        // it leaves behind is in place when Shell.StartAsync reads the directory.
        if (before is not null)
        {
            await before(link, directory);
        }

        var harness = new ShellHarness(link, directory);
        await harness.Shell.StartAsync();
        return harness;
    }

    public async Task SignInAsync(string account, string password)
    {
        Shell.Login.SetEmail(account);
        Shell.Login.SetPassword(password);
        await Shell.Login.LoginCommand().ExecuteAsync(null);
    }

    /// <summary>Signs an account in through the sign-in page; the country list is loaded as the location page would.</summary>
    public async Task<long> SignedInAsync(string name, bool paid = false)
    {
        long id = Service.AddAccount(name, "pw");
        if (paid)
        {
            Service.MarkPaid(id, TimeSpan.FromDays(30));
        }

        await SignInAsync(name, "pw");
        // The profile is dereferenced without a check, so this throws if the sign-in above failed.
        Shell.Session.Countries = await Client.GetCountriesAsync(Shell.Session.Profile!.Credentials, "en");
        return id;
    }

    public void Choose(int line, string country, string region) =>
        Shell.Session.Update(state => state with { SelectedEntry = new ProfileEntry(line, country, region) });

    /// <summary>
    /// Both sides must report the state, so a test never moves on while the client snapshot or the
    /// service status still lags the other.
    /// </summary>
    public Task WaitForStateAsync(string state) => LinkHarness.WaitUntil(() => Client.CurrentSnapshot.State == state && Service.Status.State == state);

    public async ValueTask DisposeAsync()
    {
        // The shell shuts down before the link closes, so its shutdown can still reach the
        // service.
        await Shell.ShutdownAsync();
        await link.DisposeAsync();
        if (System.IO.Directory.Exists(Directory))
        {
            System.IO.Directory.Delete(Directory, true);
        }
    }
}

internal sealed class RecordingNavigator : INavigator
{
    public List<Uri> Opened { get; } = new();

    public void Navigate(Uri uri) => Opened.Add(uri);
}

internal sealed class ExpiryAnswers : IExpiryChecker
{
    public bool CanRenew { get; set; } = true;

    public bool Expired { get; set; }

    public int Asked { get; private set; }

    public Task<bool> CanRenewAsync() => Task.FromResult(CanRenew);

    public Task<bool> IsExpiredAsync()
    {
        // Counts every expiry query; the expiry test expects exactly one.
        Asked++;
        return Task.FromResult(Expired);
    }
}

internal sealed class NoticeSink : IFilter
{
    private readonly List<Notice> shown = new();

    public IReadOnlyList<Notice> Shown
    {
        // A copy is taken under the lock, because notices may be added from another thread while a
        // test polls this list.
        get { lock (shown) return shown.ToArray(); }
    }

    public bool Matches(Notice notice)
    {
        lock (shown) shown.Add(notice);
        // Every notice is let through, so the shell behaves as if none were filtered.
        return true;
    }
}

internal sealed class ExitRecorder : IShutdownHandler
{
    public int Calls { get; private set; }

    public Task ShutdownAsync()
    {
        Calls++;
        return Task.CompletedTask;
    }
}

internal sealed class MemoryStore : ISecureStore
{
    public string Token { get; private set; } = string.Empty;

    public bool Approved { get; set; } = true;

    public string? GetLauncherPath() => Token;

    public void SetLauncherPath(string command) => Token = command;

    public void RemoveLauncherPath() => Token = string.Empty;

    /// <summary>
    /// An empty token gives an empty approval state; otherwise one byte, 0 when approved and 1 when
    /// not.
    /// </summary>
    public byte[]? GetApprovalState() => Token.Length == 0 ? [] : [(byte)(Approved ? 0 : 1)];

    public void ClearApprovalState()
    {
    }
}
