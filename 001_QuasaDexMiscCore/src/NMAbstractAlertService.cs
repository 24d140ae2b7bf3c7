/*
 * Base alert service: subclasses render info, confirmation and multi-option alerts driven by
 * callbacks, and this class wraps several of them as tasks. Each async wrapper creates a
 * TaskCompletionSource, hands the alert callbacks that complete it, and returns its task. The
 * first callback to fire sets the result and nulls the local source, so a later callback does
 * nothing instead of failing on a second SetResult.
 */
using System;
using System.Threading.Tasks;

using QuasaDex.Misc.Core.Alerts;

namespace QuasaDex.Misc.Core
{
    public abstract class NMAbstractAlertService : INMAlertService
    {
        public NMAbstractAlertService()
        {
        }

        public abstract void ShowInfoAlert(string title, string message, string buttonText = "OK", Action onConfirm = null, Action onDismissedWithConfirm = null);

        public Task<NMInfoAlertResult> ShowInfoAlertAsync(string title, string message, string buttonText = "OK")
        {
            var tcs = new TaskCompletionSource<NMInfoAlertResult>();
            var task = tcs.Task;
            // The first lambda is onConfirm and the second is onDismissedWithConfirm. Either the
            // button or a dismissal counted as confirm resolves the task. If the subclass calls
            // neither, the task never completes.
            ShowInfoAlert(title, message, buttonText, () =>
            {
                if (tcs != null)
                {
                    tcs.SetResult(NMInfoAlertResult.Confirmed);
                    // Both lambdas capture the same tcs variable, so clearing it here also turns
                    // the other callback into a no-op.
                    tcs = null;
                }
            }, () =>
            {
                if (tcs != null)
                {
                    tcs.SetResult(NMInfoAlertResult.DismissedWithConfirm);
                    tcs = null;
                }
            });

            return task;
        }

        public abstract void ShowConfirmationAlert(string title, string message, string buttonTextConfirm, string buttonTextDecline, Action onConfirm, Action onDecline, Action onDismissedWithConfirm = null, Action onDismissedWithDecline = null);

        public abstract void ShowConfirmationAlert(string title, string message, string buttonTextOption1, string buttonTextOption2, string buttonTextDecline, Action onOption1Action, Action onOption2Action, Action onDecline, Action onDismissedWithOption1 = null, Action onDismissedWithOption2 = null, Action onDismissedWithDecline = null, bool isCancelable = true);

        public abstract void ShowConfirmationAlertWithHtmlMessage(string title, string message, string buttonTextConfirm, string buttonTextDecline, Action onConfirm, Action onDecline, Action onDismissedWithConfirm = null, Action onDismissedWithDecline = null);

        public Task<NMConfirmationAlertResult> ShowConfirmationAlertAsync(string title, string message, string buttonTextConfirm, string buttonTextDecline)
        {
            var tcs = new TaskCompletionSource<NMConfirmationAlertResult>();
            var task = tcs.Task;
            // Only onConfirm and onDecline are supplied, and the dismissed callbacks stay null.
            // The task completes only when the subclass invokes one of these two.
            ShowConfirmationAlert(title, message, buttonTextConfirm, buttonTextDecline, () =>
            {
                if (tcs != null)
                {
                    tcs.SetResult(NMConfirmationAlertResult.Confirmed);
                    tcs = null;
                }
            }, () =>
            {
                if (tcs != null)
                {
                    tcs.SetResult(NMConfirmationAlertResult.Declined);
                    tcs = null;
                }
            });

            return task;
        }

        public abstract void ShowMultiOptionAlert(string title, string[] buttonTexts, string buttonTextDecline, Action<int> onConfirm, Action onDecline, Action<int> onDismissedWithConfirm = null, Action onDismissedWithDecline = null);

        public abstract void ShowMultiOptionAlert(string title, string message, string[] buttonTexts, string buttonTextDecline, Action<int> onConfirm, Action onDecline, Action<int> onDismissedWithConfirm = null, Action onDismissedWithDecline = null, string continueButtonText = "OK", string choiceDialogTitle = null);

        public Task<NMMultiOptionAlertResult> ShowMultiOptionAlertAsync(string title, string message, string[] buttonTexts, string buttonTextDecline, string continueButtonText, string choiceDialogTitle)
        {
            var tcs = new TaskCompletionSource<NMMultiOptionAlertResult>();
            var task = tcs.Task;
            // Here onConfirm and onDecline are null, and the task is completed through the
            // dismissed callbacks instead. onDismissedWithConfirm delivers the chosen index.
            // onDismissedWithDecline delivers the default result, whose SelectedOption is -1.
            ShowMultiOptionAlert(title, message, buttonTexts, buttonTextDecline, null, null, optionIndex =>
            {
                if (tcs != null)
                {
                    tcs.SetResult(new NMMultiOptionAlertResult(optionIndex));
                    tcs = null;
                }
            }, () =>
            {
                if (tcs != null)
                {
                    tcs.SetResult(new NMMultiOptionAlertResult());
                    tcs = null;
                }
            }, continueButtonText: continueButtonText, choiceDialogTitle: choiceDialogTitle);

            return task;
        }

        public Task<NMMultiOptionAlertResult> ShowMultiOptionAlertAsync(string title, string[] buttonTexts, string buttonTextDecline)
        {
            var tcs = new TaskCompletionSource<NMMultiOptionAlertResult>();
            var task = tcs.Task;
            // Same pattern as the overload above, but without a message, continue button text or
            // choice dialog title.
            ShowMultiOptionAlert(title, buttonTexts, buttonTextDecline, null, null, optionIndex =>
            {
                if (tcs != null)
                {
                    tcs.SetResult(new NMMultiOptionAlertResult(optionIndex));
                    tcs = null;
                }
            }, () =>
            {
                if (tcs != null)
                {
                    tcs.SetResult(new NMMultiOptionAlertResult());
                    tcs = null;
                }
            });

            return task;
        }
    }
}
