/*
 * Shows the app's alerts as Android dialogs on whichever activity is on top when an alert is
 * requested, or drops the alert with a warning when there is none. Each alert gets its own Answer:
 * the button, list-item or cancel handler records in it the dismiss action that belongs to that
 * answer and then runs the immediate action, and the dialog's DismissEvent runs the recorded
 * action afterwards. The multi-option alert with a message chains two dialogs and opens the option
 * list from the first dialog's dismiss action.
 */
using System;
using System.Net;
using Android.App;
using Android.Content;
using MvvmCross.Platform;
using MvvmCross.Platform.Droid.Platform;
using QuasaDex.Misc.Core;
using QuasaDex.Misc.Core.Alerts;

namespace QuasaDex.Misc.Droid.Alerts
{
	/// <summary>
	/// Alerts as AlertDialogs on the activity on top. A button runs its action when tapped and its
	/// "dismissed with" action once the dialog has gone; cancelling the dialog (Back) counts as the
	/// decline button, or as the only button of an info alert.
	/// </summary>
	public class NMAlertService : NMMainThreadDispatchingAlertService
	{
		/// <summary>
		/// Read on every alert, not at construction, so each dialog is built on the activity that
		/// is on top at that moment.
		/// </summary>
		private readonly IMvxAndroidCurrentTopActivity _topActivity;

		public NMAlertService(IMvxAndroidCurrentTopActivity topActivity)
		{
			_topActivity = topActivity;
		}

		/// <summary>
		/// The action to run when the dialog has gone, set by the answer given.
		/// </summary>
		private sealed class Answer
		{
			/// <summary>
			/// Stays null until a button, list item or cancel sets it, so a dialog dismissed any
			/// other way runs no dismiss action.
			/// </summary>
			public Action OnDismissed;
		}

		private AlertDialog.Builder NewBuilder(string title, string message)
		{
			var activity = _topActivity.Activity;
			// Without an activity, the caller shows nothing and runs none of the alert's actions.
			if (activity == null)
			{
				Mvx.Warning("No activity to show the alert '{0}' on", title);
				return null;
			}
			return new AlertDialog.Builder(activity).SetTitle(title).SetMessage(message);
		}

		/// <summary>
		/// Records the dismiss action before running onClick; the dialog then closes itself, and
		/// its DismissEvent runs the recorded action.
		/// </summary>
		private static EventHandler<DialogClickEventArgs> Button(Answer answer, Action onClick, Action onDismissed)
		{
			return (sender, e) =>
			{
				answer.OnDismissed = onDismissed;
				onClick?.Invoke();
			};
		}

		private static void Show(AlertDialog.Builder builder, Answer answer, Action onCancel, Action onDismissedWithCancel)
		{
			var dialog = builder.Create();
			// Back cancels the dialog, and the cancel handler stands in for the one answer the
			// caller chose.
			dialog.CancelEvent += (sender, e) =>
			{
				answer.OnDismissed = onDismissedWithCancel;
				onCancel?.Invoke();
			};
			// Click and cancel handlers run before the dialog is dismissed, so this handler sees
			// the action they recorded.
			dialog.DismissEvent += (sender, e) => answer.OnDismissed?.Invoke();
			dialog.Show();
		}

		protected override void ShowInfoAlertOnMainThread(string title, string message, string buttonText, Action onConfirm, Action onDismissedWithConfirm)
		{
			var builder = NewBuilder(title, message);
			if (builder != null)
			{
				var answer = new Answer();
				builder.SetPositiveButton(buttonText, Button(answer, onConfirm, onDismissedWithConfirm));
				Show(builder, answer, onConfirm, onDismissedWithConfirm);
			}
		}

		protected override void ShowConfirmationAlertOnMainThread(string title, string message, string buttonTextConfirm, string buttonTextDecline, Action onConfirm, Action onDecline, Action onDismissedWithConfirm, Action onDismissedWithDecline)
		{
			var builder = NewBuilder(title, message);
			if (builder != null)
			{
				var answer = new Answer();
				builder.SetPositiveButton(buttonTextConfirm, Button(answer, onConfirm, onDismissedWithConfirm));
				builder.SetNegativeButton(buttonTextDecline, Button(answer, onDecline, onDismissedWithDecline));
				Show(builder, answer, onDecline, onDismissedWithDecline);
			}
		}

		protected override void ShowConfirmationAlertOnMainThread(string title, string message, string buttonTextOption1, string buttonTextOption2, string buttonTextDecline, Action onOption1Action, Action onOption2Action, Action onDecline, Action onDismissedWithOption1 = null, Action onDismissedWithOption2 = null, Action onDismissedWithDecline = null, bool isCancelable = true)
		{
			var builder = NewBuilder(title, message);
			if (builder != null)
			{
				var answer = new Answer();
				builder.SetPositiveButton(buttonTextOption1, Button(answer, onOption1Action, onDismissedWithOption1));
				builder.SetNeutralButton(buttonTextOption2, Button(answer, onOption2Action, onDismissedWithOption2));
				builder.SetNegativeButton(buttonTextDecline, Button(answer, onDecline, onDismissedWithDecline));
				// When this is false, Back doesn't cancel, so the cancel handler never runs and
				// only a button closes the dialog.
				builder.SetCancelable(isCancelable);
				Show(builder, answer, onDecline, onDismissedWithDecline);
			}
		}

		/// <summary>
		/// The dialog shows the message as text: line breaks for br tags, other tags dropped.
		/// </summary>
		protected override void ShowConfirmationAlertWithHtmlMessageOnMainThread(string title, string message, string buttonTextConfirm, string buttonTextDecline, Action onConfirm, Action onDecline, Action onDismissedWithConfirm, Action onDismissedWithDecline)
		{
			// Example: "a&lt;b&gt;" becomes "a<b>", because entities are decoded only after tags
			// are removed; decoding first would turn it into a tag and drop it.
			var text = WebUtility.HtmlDecode(Regexes.HtmlTags.Replace(Regexes.BrTags.Replace(message, "\n"), ""));
			ShowConfirmationAlertOnMainThread(title, text, buttonTextConfirm, buttonTextDecline, onConfirm, onDecline, onDismissedWithConfirm, onDismissedWithDecline);
		}

		protected override void ShowMultiOptionAlertOnMainThread(string title, string[] buttonTexts, string buttonTextDecline, Action<int> onConfirm, Action onDecline, Action<int> onDismissedWithConfirm = null, Action onDismissedWithDecline = null)
		{
			var builder = NewBuilder(title, null);
			if (builder != null)
			{
				var answer = new Answer();
				builder.SetItems(buttonTexts, (sender, e) =>
				{
					// The index of the tapped item in buttonTexts, for example 1 for the second;
					// tapping an item closes the dialog the way a button does.
					var option = e.Which;
					answer.OnDismissed = () => onDismissedWithConfirm?.Invoke(option);
					onConfirm?.Invoke(option);
				});
				builder.SetNegativeButton(buttonTextDecline, Button(answer, onDecline, onDismissedWithDecline));
				Show(builder, answer, onDecline, onDismissedWithDecline);
			}
		}

		/// <summary>
		/// The message comes first, with the continue and decline buttons; continue opens the list of
		/// options, titled choiceDialogTitle (or the title).
		/// </summary>
		protected override void ShowMultiOptionAlertOnMainThread(string title, string message, string[] buttonTexts, string buttonTextDecline, Action<int> onConfirm, Action onDecline, Action<int> onDismissedWithConfirm = null, Action onDismissedWithDecline = null, string continueButtonText = "OK", string choiceDialogTitle = null)
		{
			var builder = NewBuilder(title, message);
			if (builder != null)
			{
				var answer = new Answer();
				// Continue runs nothing at once; its dismiss action opens the option list, so the
				// list appears only after this dialog has gone, and declining there runs the same
				// decline actions.
				builder.SetPositiveButton(continueButtonText, Button(answer, null, () => ShowMultiOptionAlertOnMainThread(choiceDialogTitle ?? title, buttonTexts, buttonTextDecline, onConfirm, onDecline, onDismissedWithConfirm, onDismissedWithDecline)));
				builder.SetNegativeButton(buttonTextDecline, Button(answer, onDecline, onDismissedWithDecline));
				Show(builder, answer, onDecline, onDismissedWithDecline);
			}
		}
	}
}
