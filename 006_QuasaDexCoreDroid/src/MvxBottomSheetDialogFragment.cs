using Android.OS;
using Android.Support.V4.App;
using MvvmCross.Binding.BindingContext;
using MvvmCross.Binding.Droid.BindingContext;
using MvvmCross.Core.ViewModels;

namespace QuasaDex.Core.Droid.Fragging.Fragments
{
	/// <summary>
	/// Bottom-sheet dialog fragment that builds its own view model from its request argument, as
	/// MvxFragment. The Android stand-in has no bottom sheet, so it is shown as a dialog.
	/// </summary>
	public class MvxBottomSheetDialogFragment : DialogFragment, IMvxFragmentView, IMvxLayoutInflaterHolder
	{
		private IMvxViewModel _viewModel;

		public IMvxBindingContext BindingContext { get; set; }

		public IMvxViewModel ViewModel
		{
			get { return _viewModel; }
			set
			{
				_viewModel = value;
				if (BindingContext != null)
				{
					BindingContext.DataContext = value;
				}
			}
		}

		public override void OnCreate(Bundle savedInstanceState)
		{
			base.OnCreate(savedInstanceState);
			this.EnsureViewModelAndBindingContext(Activity, Arguments);
		}

		public override void OnDestroyView()
		{
			base.OnDestroyView();
			BindingContext?.ClearAllBindings();
		}
	}
}
