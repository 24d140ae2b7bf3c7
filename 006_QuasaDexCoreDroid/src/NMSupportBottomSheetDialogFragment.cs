/*
 * A bottom sheet dialog fragment that tells its view model it will appear on start and will
 * disappear on stop. On each start it first clears the view model's type from the single-instance
 * cache. Subclasses can turn off the dimmed background, which switches the dialog to the no-frame
 * style while keeping the current theme. The generic subclass only narrows the view model type.
 */
using MvvmCross.Droid.Views;
using MvvmCross.Platform;
using QuasaDex.Core.Core;
using QuasaDex.Core.Droid.Fragging;
using QuasaDex.Core.Droid.Fragging.Fragments;

namespace QuasaDex.Core.Droid
{
	[MvxOwnedViewModelFragment]
	public class NMSupportBottomSheetDialogFragment : MvxBottomSheetDialogFragment
	{
		private const string LogTag = "NMSupportBottomSheetDialogFragment";

		public new NMViewModel ViewModel
		{
			get
			{
				return (NMViewModel)base.ViewModel;
			}
			set
			{
				base.ViewModel = value;
			}
		}

		public override void OnCreate(Android.OS.Bundle savedInstanceState)
		{
			base.OnCreate(savedInstanceState);
			// SetStyle runs in OnCreate, before the dialog is built, so the style applies to it.
			if (!UseDimmedBackground)
			{
				SetStyle(StyleNoFrame, Theme);
			}
		}

		public override void OnSaveInstanceState(Android.OS.Bundle outState)
		{
			base.OnSaveInstanceState(outState);
		}

		public override void OnStart()
		{
			base.OnStart();
			// The cache is cleared before will-appear on every start, not only the first.
			RemoveViewModelFromCacheIfNecessary();
			ViewModel.OnViewModelWillAppear();
		}

		private void RemoveViewModelFromCacheIfNecessary()
		{
			IMvxMultipleViewModelCache mvxMultipleViewModelCache = Mvx.Resolve<IMvxMultipleViewModelCache>();
			mvxMultipleViewModelCache.GetAndClear(ViewModel.GetType(), "singleInstanceCache");
		}

		public override void OnStop()
		{
			base.OnStop();
			ViewModel.OnViewModelWillDisappear();
		}

		public override void OnDestroy()
		{
			base.OnDestroy();
		}

		protected virtual bool UseDimmedBackground => true;
	}
	public abstract class NMSupportBottomSheetDialogFragment<TViewModel> : NMSupportBottomSheetDialogFragment where TViewModel : NMViewModel
	{
		public new TViewModel ViewModel
		{
			get
			{
				return (TViewModel)base.ViewModel;
			}
			set
			{
				base.ViewModel = value;
			}
		}
	}
}
