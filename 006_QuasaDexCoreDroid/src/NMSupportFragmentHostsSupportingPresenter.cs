/*
 * Routes view model requests and close hints to registered fragment hosts, falling back to the
 * standard Android presenter. Hosts are asked newest registration first, and the first host that
 * accepts a request handles it alone. That host reuses a cached fragment if it has one, or else is
 * given a new fragment from the view loader registered in the constructor. A close hint goes to
 * the first host that can close its view model; any other hint, or one no host accepts, goes to
 * the base presenter.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Support.V4.App;
using MvvmCross.Core.ViewModels;
using MvvmCross.Core.Views;
using MvvmCross.Droid.Views;
using MvvmCross.Platform;

namespace QuasaDex.Core.Droid
{
	public class NMSupportFragmentHostsSupportingPresenter : MvxAndroidViewPresenter, INMSupportFragmentHostsSupportingPresenter, IMvxAndroidViewPresenter, IMvxViewPresenter
	{
		/// <summary>
		/// Kept in registration order; RegisterHost skips a host that is already present.
		/// </summary>
		private readonly IList<INMSupportFragmentHost> _hosts = new List<INMSupportFragmentHost>();

		/// <summary>
		/// Newest registration comes first; for example, if host A and then host B register, B is
		/// asked before A.
		/// </summary>
		private IEnumerable<INMSupportFragmentHost> HostsFromMostRecentToLast => _hosts.Reverse();

		public NMSupportFragmentHostsSupportingPresenter()
		{
			// Registers the loader type so CreateFragmentForRequest can resolve it.
			Mvx.RegisterType<INMSupportFragmentViewLoader, NMSupportFragmentViewLoader>();
		}

		public void RegisterHost(INMSupportFragmentHost host)
		{
			if (!_hosts.Contains(host))
			{
				_hosts.Add(host);
			}
		}

		public void UnregisterHost(INMSupportFragmentHost host)
		{
			if (_hosts.Contains(host))
			{
				_hosts.Remove(host);
			}
		}

		public override void Show(MvxViewModelRequest request)
		{
			bool flag = false;
			foreach (INMSupportFragmentHost item in HostsFromMostRecentToLast)
			{
				if (item.CanShowRequest(request))
				{
					if (!item.ShowCachedFragmentIfAvailable(request))
					{
						Fragment fragment = CreateFragmentForRequest(request);
						item.ShowRequest(request, fragment);
					}
					flag = true;
					break;
				}
			}
			if (!flag)
			{
				base.Show(request);
			}
		}

		private Fragment CreateFragmentForRequest(MvxViewModelRequest request)
		{
			INMSupportFragmentViewLoader nMSupportFragmentViewLoader = Mvx.Resolve<INMSupportFragmentViewLoader>();
			return nMSupportFragmentViewLoader.LoadFragment(request);
		}

		public override void ChangePresentation(MvxPresentationHint hint)
		{
			bool flag = false;
			if (hint is MvxClosePresentationHint mvxClosePresentationHint)
			{
				IMvxViewModel viewModelToClose = mvxClosePresentationHint.ViewModelToClose;
				foreach (INMSupportFragmentHost item in HostsFromMostRecentToLast)
				{
					if (item.CanCloseViewModel(viewModelToClose))
					{
						item.CloseViewModel(viewModelToClose);
						flag = true;
						break;
					}
				}
			}
			if (!flag)
			{
				base.ChangePresentation(hint);
			}
		}
	}
}
