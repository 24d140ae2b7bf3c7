using Android.OS;

namespace QuasaDex.Core.Droid.Fragging.Fragments
{
	/// <summary>
	/// Dialog fragment that builds its own view model from its request argument, as MvxFragment does;
	/// its view model and binding context are those of MvvmCross's dialog fragment.
	/// </summary>
	public class MvxDialogFragment : MvvmCross.Droid.Support.V4.MvxDialogFragment, IMvxFragmentView
	{
		public override void OnCreate(Bundle savedInstanceState)
		{
			base.OnCreate(savedInstanceState);
			this.EnsureViewModelAndBindingContext(Activity, Arguments);
		}
	}
}
