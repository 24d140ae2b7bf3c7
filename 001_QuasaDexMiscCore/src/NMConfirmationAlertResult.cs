/*
 * Outcome of ShowConfirmationAlertAsync: Declined or Confirmed.
 */
namespace QuasaDex.Misc.Core
{
    public enum NMConfirmationAlertResult
    {
        Declined,
        Confirmed,
    }
}
