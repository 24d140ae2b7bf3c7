using Android.OS;
using Android.Support.V4.App;
using MvvmCross.Binding.BindingContext;
using MvvmCross.Binding.Droid.BindingContext;
using MvvmCross.Core.ViewModels;

namespace QuasaDex.Core.Droid.Fragging.Fragments
{
	/// <summary>
	/// Dialog fragment that builds its own view model from its request argument, as MvxFragment.
	/// </summary>
	public class MvxDialogFragment : DialogFragment, IMvxFragmentView, IMvxLayoutInflaterHolder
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
