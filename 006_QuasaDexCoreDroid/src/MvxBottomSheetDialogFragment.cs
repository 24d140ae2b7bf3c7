namespace QuasaDex.Core.Droid.Fragging.Fragments
{
	/// <summary>
	/// Bottom-sheet dialog fragment that builds its own view model from its request argument, as
	/// MvxFragment. The Android stand-in has no bottom sheet, so it is shown as a dialog.
	/// </summary>
	public class MvxBottomSheetDialogFragment : MvxDialogFragment
	{
	}
}
