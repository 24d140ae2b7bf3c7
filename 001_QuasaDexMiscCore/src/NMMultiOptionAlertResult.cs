/*
 * Outcome of a multi-option alert: the selected button index, or -1 for a decline, which
 * WasConfirmed tests.
 */
namespace QuasaDex.Misc.Core
{
    public class NMMultiOptionAlertResult
    {
        public NMMultiOptionAlertResult()
        {
            SelectedOption = -1;
        }

        public NMMultiOptionAlertResult(int selectedOption)
        {
            SelectedOption = selectedOption;
        }

        public bool WasConfirmed => SelectedOption != -1;

        public int SelectedOption { get; private set; }
    }
}
