using RenleLor.Core.Services;

namespace Accounts;

public interface IExpiryChecker
{
    Task<bool> CanRenewAsync();

    Task<bool> IsExpiredAsync();

    /// <summary>
    /// Renew is offered whenever the account is expired; CanRenewAsync is not consulted here.
    /// </summary>
    public async Task<ExpiredChoice> GetExpiredChoiceAsync()
    {
        return await IsExpiredAsync().ConfigureAwait(true) ? ExpiredChoice.Renew : ExpiredChoice.Close;
    }
}
