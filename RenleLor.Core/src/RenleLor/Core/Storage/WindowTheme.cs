/*
 * Declares session kinds and window themes; unset values default to Email and System.
 */
namespace RenleLor.Core.Storage
{
    public enum SessionKind
    {
        Email,
        Id,
        Guest,
    }

    public enum WindowTheme
    {
        System,
        Light,
        Dark,
    }
}
