using Android.Content;
using Android.OS;
using Android.Support.V4.App;
using MvvmCross.Binding.BindingContext;
using MvvmCross.Binding.Droid.BindingContext;
using MvvmCross.Core.ViewModels;
using MvvmCross.Core.Views;
using MvvmCross.Droid.Views;
using MvvmCross.Platform;

namespace QuasaDex.Core.Droid.Fragging.Fragments
{
	/// <summary>
	/// A fragment that is an MvvmCross view: its view model and the binding context its layouts
	/// are bound through.
	/// </summary>
	public interface IMvxFragmentView : IMvxView, IMvxBindingContextOwner
	{
	}

	/// <summary>
	/// Support fragment that builds its own view model from the request the fragment view loader
	/// put into its arguments, and binds its layouts to it.
	/// </summary>
	public class MvxFragment : Fragment, IMvxFragmentView, IMvxLayoutInflaterHolder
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
			// The next OnCreateView binds a new view.
			BindingContext?.ClearAllBindings();
		}
	}

	internal static class MvxFragmentViewExtensions
	{
		private const string ViewModelRequestKey = "__mvxViewModelRequest";
		private const string ViewModelCacheTag = "singleInstanceCache";

		/// <summary>
		/// Gives the fragment a binding context over its activity's inflater and, unless it has
		/// one, the view model of the request in its arguments: the one cached for that type when
		/// the fragment's state was saved, else a new one from the view-model loader.
		/// </summary>
		internal static void EnsureViewModelAndBindingContext<TFragment>(this TFragment view, Context context, Bundle arguments)
			where TFragment : Fragment, IMvxFragmentView, IMvxLayoutInflaterHolder
		{
			if (view.BindingContext == null)
			{
				view.BindingContext = new MvxAndroidBindingContext(context, view);
			}
			if (view.ViewModel == null)
			{
				var serializedRequest = arguments?.GetString(ViewModelRequestKey);
				if (serializedRequest != null)
				{
					var request = Mvx.Resolve<IMvxNavigationSerializer>().Serializer.DeserializeObject<MvxViewModelRequest>(serializedRequest);
					var cachedViewModel = Mvx.Resolve<IMvxMultipleViewModelCache>().GetAndClear(request.ViewModelType, ViewModelCacheTag);
					view.ViewModel = cachedViewModel ?? Mvx.Resolve<IMvxViewModelLoader>().LoadViewModel(request);
				}
			}
			view.BindingContext.DataContext = view.ViewModel;
		}
	}
}
