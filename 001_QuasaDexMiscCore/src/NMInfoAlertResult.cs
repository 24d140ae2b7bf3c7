/*
 * Outcome of ShowInfoAlertAsync: Confirmed, or dismissed with confirm.
 */
namespace QuasaDex.Misc.Core
{
    public enum NMInfoAlertResult
    {
        Confirmed,
        DismissedWithConfirm
    }
}
