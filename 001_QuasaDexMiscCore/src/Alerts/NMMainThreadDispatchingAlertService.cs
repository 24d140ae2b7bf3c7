/*
 * Base for platform alert services that routes every callback-style alert through MvvmCross's
 * main-thread dispatcher. Each public override resolves IMvxMainThreadDispatcher from the Mvx
 * container at call time. It then queues a lambda that forwards every argument unchanged to the
 * matching abstract OnMainThread method. A subclass only has to build and show the native dialog
 * in those methods. An IMvxMainThreadDispatcher must be registered with Mvx before any alert is
 * shown, because each call resolves it anew and nothing is cached.
 */
using System;

using MvvmCross.Platform;
using MvvmCross.Platform.Core;

namespace QuasaDex.Misc.Core.Alerts
{
    public abstract class NMMainThreadDispatchingAlertService : NMAbstractAlertService
    {
        #region Abstract members

        /// <summary>
        /// Subclasses implement these to build the native dialog; they are called only from the
        /// lambdas queued below, so they can touch UI objects directly.
        /// </summary>
        protected abstract void ShowInfoAlertOnMainThread(string title, string message,
            string buttonText, Action onConfirm, Action onDismissedWithConfirm);

        protected abstract void ShowConfirmationAlertOnMainThread(
            string title, string message, string buttonTextConfirm,
            string buttonTextDecline, Action onConfirm, Action onDecline,
            Action onDismissedWithConfirm, Action onDismissedWithDecline);

        /// <summary>
        /// The defaults declared here never take effect from this class, because the override below
        /// passes every argument, including isCancelable, explicitly.
        /// </summary>
        protected abstract void ShowConfirmationAlertOnMainThread(
            string title, string message, string buttonTextOption1, string buttonTextOption2,
            string buttonTextDecline, Action onOption1Action, Action onOption2Action, Action onDecline,
            Action onDismissedWithOption1 = null, Action onDismissedWithOption2 = null,
            Action onDismissedWithDecline = null, bool isCancelable = true);

        protected abstract void ShowConfirmationAlertWithHtmlMessageOnMainThread(
            string title, string message, string buttonTextConfirm,
            string buttonTextDecline, Action onConfirm, Action onDecline,
            Action onDismissedWithConfirm, Action onDismissedWithDecline);

        /// <summary>
        /// Two multi-option variants mirror the public overloads; the second adds a message, a
        /// continue-button text and a choice-dialog title.
        /// </summary>
        protected abstract void ShowMultiOptionAlertOnMainThread(
            string title, string[] buttonTexts, string buttonTextDecline,
            Action<int> onConfirm, Action onDecline,
            Action<int> onDismissedWithConfirm = null,
            Action onDismissedWithDecline = null);

        protected abstract void ShowMultiOptionAlertOnMainThread(
            string title, string message, string[] buttonTexts, string buttonTextDecline,
            Action<int> onConfirm, Action onDecline,
            Action<int> onDismissedWithConfirm = null, Action onDismissedWithDecline = null,
            string continueButtonText = "OK",
            string choiceDialogTitle = null);

        #endregion

        #region Public members

        public NMMainThreadDispatchingAlertService()
        {
        }

        public override void ShowInfoAlert(string title, string message,
            string buttonText = "OK",
            Action onConfirm = null,
            Action onDismissedWithConfirm = null)
        {
            // The dispatcher is looked up on every call instead of once in the constructor, so it
            // only has to be registered by the time an alert is requested.
            var dispatcher = Mvx.Resolve<IMvxMainThreadDispatcher>();

            // The lambda captures the arguments as passed, so the callbacks handed to the subclass
            // are the caller's own delegates, not copies or wrappers.
            dispatcher.RequestMainThreadAction(() =>
                ShowInfoAlertOnMainThread(title, message, buttonText, onConfirm, onDismissedWithConfirm));
        }

        public override void ShowConfirmationAlert(string title, string message,
            string buttonTextConfirm, string buttonTextDecline,
            Action onConfirm, Action onDecline,
            Action onDismissedWithConfirm = null, Action onDismissedWithDecline = null)
        {
            var dispatcher = Mvx.Resolve<IMvxMainThreadDispatcher>();

            dispatcher.RequestMainThreadAction(() =>
                ShowConfirmationAlertOnMainThread(title, message, buttonTextConfirm, buttonTextDecline,
                    onConfirm, onDecline, onDismissedWithConfirm, onDismissedWithDecline));
        }

        /// <summary>
        /// isCancelable is captured with the other arguments and forwarded, so the caller's choice
        /// reaches the native dialog.
        /// </summary>
        public override void ShowConfirmationAlert(string title, string message,
            string buttonTextOption1, string buttonTextOption2,
            string buttonTextDecline,
            Action onOption1Action, Action onOption2Action, Action onDecline,
            Action onDismissedWithOption1 = null, Action onDismissedWithOption2 = null,
            Action onDismissedWithDecline = null,
            bool isCancelable = true)
        {
            var dispatcher = Mvx.Resolve<IMvxMainThreadDispatcher>();

            dispatcher.RequestMainThreadAction(() =>
                ShowConfirmationAlertOnMainThread(title, message, buttonTextOption1, buttonTextOption2, buttonTextDecline,
                    onOption1Action, onOption2Action, onDecline, onDismissedWithOption1, onDismissedWithOption2,
                    onDismissedWithDecline, isCancelable));
        }

        public override void ShowConfirmationAlertWithHtmlMessage(string title, string message,
            string buttonTextConfirm, string buttonTextDecline,
            Action onConfirm, Action onDecline,
            Action onDismissedWithConfirm = null, Action onDismissedWithDecline = null)
        {
            var dispatcher = Mvx.Resolve<IMvxMainThreadDispatcher>();

            dispatcher.RequestMainThreadAction(() =>
                ShowConfirmationAlertWithHtmlMessageOnMainThread(title, message, buttonTextConfirm, buttonTextDecline,
                    onConfirm, onDecline, onDismissedWithConfirm, onDismissedWithDecline));
        }

        /// <summary>
        /// Forwards the int-taking confirm callbacks unchanged; reporting which option was picked
        /// is left to the subclass.
        /// </summary>
        public override void ShowMultiOptionAlert(
            string title, string[] buttonTexts, string buttonTextDecline,
            Action<int> onConfirm, Action onDecline,
            Action<int> onDismissedWithConfirm = null, Action onDismissedWithDecline = null)
        {
            var dispatcher = Mvx.Resolve<IMvxMainThreadDispatcher>();

            dispatcher.RequestMainThreadAction(() =>
                ShowMultiOptionAlertOnMainThread(title, buttonTexts, buttonTextDecline, onConfirm, onDecline,
                    onDismissedWithConfirm, onDismissedWithDecline));
        }

        /// <summary>
        /// continueButtonText and choiceDialogTitle are captured and forwarded like the other
        /// arguments, with "OK" and null as defaults when the caller omits them.
        /// </summary>
        public override void ShowMultiOptionAlert(string title, string message,
            string[] buttonTexts, string buttonTextDecline,
            Action<int> onConfirm, Action onDecline,
            Action<int> onDismissedWithConfirm = null, Action onDismissedWithDecline = null,
            string continueButtonText = "OK", string choiceDialogTitle = null)
        {
            var dispatcher = Mvx.Resolve<IMvxMainThreadDispatcher>();

            dispatcher.RequestMainThreadAction(() =>
                ShowMultiOptionAlertOnMainThread(title, message, buttonTexts, buttonTextDecline,
                    onConfirm, onDecline,
                    onDismissedWithConfirm, onDismissedWithDecline, continueButtonText, choiceDialogTitle));
        }

        #endregion
    }
}
