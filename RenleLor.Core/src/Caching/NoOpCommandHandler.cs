using Accounts;

namespace Caching;

/// <summary>
/// Shared do-nothing visitor; every command is ignored.
/// </summary>
public sealed class NoOpCommandHandler : IVisitor
{
    public static readonly NoOpCommandHandler Instance = new NoOpCommandHandler();

    public void Visit(ExecutableCommand command)
    {
    }
}
