/*
 * A fragment that hosts other fragments for the presenter. It registers with the presenter while
 * started and queues view model requests until its activity is created, then replays them. Start,
 * stop and hidden changes become a single will-appear or will-disappear call on its view model,
 * and _isShown prevents repeated calls. Its visibility is saved in the instance state, so a
 * fragment restored while hidden stays hidden to its view model. The host methods here refuse
 * every request or do nothing, and subclasses override them to accept and show requests.
 */
using System.Collections.Generic;
using Android.OS;
using Android.Support.V4.App;
using MvvmCross.Droid.Views;
using MvvmCross.Platform;
using QuasaDex.Core.Core;
using QuasaDex.Core.Droid.Fragging;
using QuasaDex.Core.Droid.Fragging.Fragments;
using MvvmCross.Core.ViewModels;

namespace QuasaDex.Core.Droid
{
	[MvxOwnedViewModelFragment]
	public class NMHostSupportFragment : NMSupportFragment, INMSupportFragmentHost
	{
		private const string LogTag = "NMHostSupportFragment";

		private const string IsVisibleSavedStateKey = "IsVisibleSavedStateKey";

		/// <summary>
		/// Defaults to true so a fresh fragment reports itself as shown on first start; hiding and
		/// showing keep it current, so a hidden fragment stays unannounced when it starts again.
		/// </summary>
		private bool _wasFragmentVisibleBeforeDestroy = true;

		/// <summary>
		/// Starts true, so requests that arrive before OnActivityCreated are queued in
		/// _pendingRequests instead of shown; ExecutePendingViewModelRequests turns it off.
		/// </summary>
		private bool _shouldDelayIncomingViewModelRequests = true;

		private bool _isShown;

		/// <summary>
		/// Keyed by request, so if the same request object arrives twice before the flush, only the
		/// last fragment is kept.
		/// </summary>
		private IDictionary<MvxViewModelRequest, Fragment> _pendingRequests = new Dictionary<MvxViewModelRequest, Fragment>();

		protected bool ShouldDelayIncomingViewModelRequests { get => _shouldDelayIncomingViewModelRequests; set => _shouldDelayIncomingViewModelRequests = value; }

		public override void OnCreate(Bundle savedInstanceState)
		{
			// Registration happens here and again in OnStart because OnStop unregisters; the
			// presenter ignores a host that is already listed.
			RegisterAsHost();
			// A fresh creation clears any cached single instance of this fragment's view model so
			// a new one is built; a restore reads back the saved visibility instead.
			if (savedInstanceState == null)
			{
				RemoveViewModelFromCacheIfNecessary();
			}
			else
			{
				_wasFragmentVisibleBeforeDestroy = savedInstanceState.GetBoolean(IsVisibleSavedStateKey);
			}
			base.OnCreate(savedInstanceState);
		}

		public override void OnActivityCreated(Bundle savedInstanceState)
		{
			base.OnActivityCreated(savedInstanceState);
			ExecutePendingViewModelRequests();
		}

		public override void OnSaveInstanceState(Android.OS.Bundle outState)
		{
			base.OnSaveInstanceState(outState);
			// IsVisible is false for a hidden fragment, so a fragment restored while hidden does
			// not call OnShown at its next start.
			outState.PutBoolean(IsVisibleSavedStateKey, IsVisible);
		}

		public override void OnStart()
		{
			RegisterAsHost();
			base.OnStart();
			if (_wasFragmentVisibleBeforeDestroy)
			{
				NotifyOnShown();
			}
		}

		public override void OnHiddenChanged(bool hidden)
		{
			base.OnHiddenChanged(hidden);
			_wasFragmentVisibleBeforeDestroy = !hidden;
			if (hidden)
			{
				NotifyOnHidden();
			}
			else
			{
				NotifyOnShown();
			}
		}

		public override void OnStop()
		{
			base.OnStop();
			UnregisterAsHost();
			// Stopping always reports hidden, so the next OnStart can report shown again.
			NotifyOnHidden();
		}

		public override void OnDestroy()
		{
			base.OnDestroy();
		}

		private void NotifyOnShown()
		{
			// _isShown keeps shown and hidden alternating. For example, OnStart followed by
			// OnHiddenChanged(false) calls OnShown only once.
			if (!_isShown)
			{
				_isShown = true;
				OnShown();
			}
		}

		private void NotifyOnHidden()
		{
			if (_isShown)
			{
				_isShown = false;
				OnHidden();
			}
		}

		public override void OnShown()
		{
			ViewModel.OnViewModelWillAppear();
		}

		public override void OnHidden()
		{
			ViewModel.OnViewModelWillDisappear();
		}

		private void RegisterAsHost()
		{
			INMSupportFragmentHostsSupportingPresenter nMSupportFragmentHostsSupportingPresenter = Mvx.Resolve<INMSupportFragmentHostsSupportingPresenter>();
			nMSupportFragmentHostsSupportingPresenter.RegisterHost(this);
		}

		private void UnregisterAsHost()
		{
			INMSupportFragmentHostsSupportingPresenter nMSupportFragmentHostsSupportingPresenter = Mvx.Resolve<INMSupportFragmentHostsSupportingPresenter>();
			nMSupportFragmentHostsSupportingPresenter.UnregisterHost(this);
		}

		protected void ExecutePendingViewModelRequests()
		{
			// The flag is cleared before the loop, so any request arriving during the loop is
			// shown at once and is not added to the dictionary being enumerated.
			_shouldDelayIncomingViewModelRequests = false;
			foreach (MvxViewModelRequest key in _pendingRequests.Keys)
			{
				Fragment fragment = _pendingRequests[key];
				ShowRequestImmediately(key, fragment);
			}
			_pendingRequests.Clear();
		}

		private void RemoveViewModelFromCacheIfNecessary()
		{
			IMvxViewModelTypeFinder mvxViewModelTypeFinder = Mvx.Resolve<IMvxViewModelTypeFinder>();
			System.Type viewModelType = mvxViewModelTypeFinder.FindTypeOrNull(GetType());
			IMvxMultipleViewModelCache mvxMultipleViewModelCache = Mvx.Resolve<IMvxMultipleViewModelCache>();
			mvxMultipleViewModelCache.GetAndClear(viewModelType, "singleInstanceCache");
		}

		/// <summary>
		/// Returns false, so the presenter passes the request to the next host or to its default
		/// display.
		/// </summary>
		public virtual bool CanShowRequest(MvxViewModelRequest request)
		{
			return false;
		}

		public virtual bool ShowCachedFragmentIfAvailable(MvxViewModelRequest request)
		{
			return false;
		}

		public virtual void ShowRequest(MvxViewModelRequest request, Fragment fragment)
		{
			if (_shouldDelayIncomingViewModelRequests)
			{
				_pendingRequests[request] = fragment;
			}
			else
			{
				ShowRequestImmediately(request, fragment);
			}
		}

		public virtual void ShowRequestImmediately(MvxViewModelRequest request, Fragment fragment)
		{
		}

		public virtual bool CanCloseViewModel(IMvxViewModel viewModel)
		{
			return false;
		}

		public virtual void CloseViewModel(IMvxViewModel viewModel)
		{
		}
	}
	public abstract class NMHostSupportFragment<TViewModel> : NMHostSupportFragment where TViewModel : NMViewModel
	{
		/// <summary>
		/// Casts the base view model to TViewModel, so the getter throws InvalidCastException if a
		/// view model of another type was assigned.
		/// </summary>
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
