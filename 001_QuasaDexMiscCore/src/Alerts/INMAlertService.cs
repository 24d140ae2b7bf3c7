/*
 * Defines the app-wide alert contract in two styles: callback overloads that return immediately
 * and report the user's choice through Action delegates, and async overloads that return a Task of
 * a result enum. Dialogs come in four kinds: one-button info, two-button confirmation (also with
 * an HTML message), three-button confirmation, and multi-option lists where one int-taking
 * callback serves every option button. Each kind has separate callbacks for a button press and for
 * a dismissal that counts as that choice.
 */
using System;
using System.Threading.Tasks;

namespace QuasaDex.Misc.Core.Alerts
{
    public interface INMAlertService
    {
        /// <summary>
        /// buttonText defaults to "OK", and both callbacks may be null, so a caller can show a bare
        /// notice with only a title and message.
        /// </summary>
        void ShowInfoAlert(string title, string message, string buttonText = "OK",
            Action onConfirm = null, Action onDismissedWithConfirm = null);
        void ShowConfirmationAlert(string title, string message, string buttonTextConfirm,
            string buttonTextDecline,
            Action onConfirm, Action onDecline, Action onDismissedWithConfirm = null,
            Action onDismissedWithDecline = null);
        /// <summary>
        /// The three-button form has a separate callback per option, and isCancelable (true by
        /// default) is passed on to the implementation.
        /// </summary>
        void ShowConfirmationAlert(string title, string message,
            string buttonTextOption1, string buttonTextOption2, string buttonTextDecline,
            Action onOption1Action, Action onOption2Action, Action onDecline,
            Action onDismissedWithOption1 = null,
            Action onDismissedWithOption2 = null,
            Action onDismissedWithDecline = null,
            bool isCancelable = true);
        void ShowConfirmationAlertWithHtmlMessage(string title, string message,
            string buttonTextConfirm, string buttonTextDecline,
            Action onConfirm, Action onDecline, Action onDismissedWithConfirm = null,
            Action onDismissedWithDecline = null);
        /// <summary>
        /// The option buttons share one Action&lt;int&gt; instead of each having its own Action,
        /// while the decline button keeps a plain Action.
        /// </summary>
        void ShowMultiOptionAlert(string title,
            string[] buttonTexts, string buttonTextDecline,
            Action<int> onConfirm, Action onDecline, Action<int> onDismissedWithConfirm = null,
            Action onDismissedWithDecline = null);
        void ShowMultiOptionAlert(string title, string message,
            string[] buttonTexts, string buttonTextDecline,
            Action<int> onConfirm, Action onDecline, Action<int> onDismissedWithConfirm = null,
            Action onDismissedWithDecline = null, string continueButtonText = "OK",
            string choiceDialogTitle = null);
        /// <summary>
        /// The async overloads have no callback parameters; the outcome comes back as
        /// NMInfoAlertResult, NMConfirmationAlertResult or NMMultiOptionAlertResult.
        /// </summary>
        Task<NMInfoAlertResult> ShowInfoAlertAsync(
            string title, string message, string buttonText = "OK");
        Task<NMConfirmationAlertResult> ShowConfirmationAlertAsync(
            string title, string message, string buttonTextConfirm, string buttonTextDecline);
        Task<NMMultiOptionAlertResult> ShowMultiOptionAlertAsync(
            string title, string[] buttonTexts, string buttonTextDecline);
        Task<NMMultiOptionAlertResult> ShowMultiOptionAlertAsync(
            string title, string message,
            string[] buttonTexts, string buttonTextDecline,
            string continueButtonText, string choiceDialogTitle);
    }
}
