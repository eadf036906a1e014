/*
 * Declares expiry choices and page kinds; unset values default to Close and None.
 */
namespace RenleLor.Core.Services
{
    public enum ExpiredChoice
    {
        Close,
        ChooseLocation,
        Renew
    }

    public enum PageKind
    {
        None,
        Login,
        Main,
        Locations,
        Settings,
        Purchase
    }
}
