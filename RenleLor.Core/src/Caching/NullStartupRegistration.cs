using Accounts;

namespace Caching;

public sealed class NullStartupRegistration : IToggleable
{
    public static NullStartupRegistration Instance { get; } = new NullStartupRegistration();

    public bool IsEnabled => false;

    public bool Probe()
    {
        return false;
    }

    public bool SetEnabled(bool enabled)
    {
        return false;
    }

    public void Reset()
    {
    }
}
