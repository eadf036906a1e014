using RenleLor.Core.ViewModels;

namespace Accounts;

public interface ISettingsView
{
    void Show();

    void Hide();

    void Refresh();

    void Reset();

    void NavigateTo(SettingsSection section);

    void Save();

    /// <summary>
    /// Default does nothing, so implementers need not handle dismissal.
    /// </summary>
    public void Dismiss()
    {
    }
}
