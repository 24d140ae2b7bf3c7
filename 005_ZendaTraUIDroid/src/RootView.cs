/*
 * Portrait main activity that hosts a navigation drawer and a fragment navigation stack for
 * RootViewModel. Drawer taps, back presses and saved state all update _selectedMenuItemId, which
 * decides whether a tap runs a view-model command. Through its two interfaces it lets other code
 * set the toolbar title and show or hide a loading overlay. CanShowRequest limits which view
 * models it hosts, and ShouldClearNavigationStackBeforeShowingRequest picks the ones that start a
 * fresh stack. A location-provider receiver is live only between OnStart and OnStop.
 */
using System;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Locations;
using Android.OS;
using Android.Support.Constraints;
using Android.Support.Design.Widget;
using Android.Support.V7.Widget;
using Android.Support.V7.App;
using Android.Views;
using MvvmCross.Core.ViewModels;
using MvvmCross.Binding.Droid.BindingContext;
using MvvmCross.Droid.Support.V7.RecyclerView;
using QuasaDex.Core.Droid;
using ZendaTra.Core;
using MvvmCross.Binding.BindingContext;
using Android.Support.V4.Graphics.Drawable;
using Android.Widget;

namespace ZendaTra.UI.Droid
{
	[Activity(
		Theme = "@style/Theme.ZendaTra",
		ScreenOrientation = ScreenOrientation.Portrait)]
	public class RootView : NMNavigationViewMenuDrawerActivity<RootViewModel>, IToolbarProvidingActivity, ILoadingIndicatorProvidingActivity
	{
		/// <summary>
		/// Bundle key under which _selectedMenuItemId survives activity recreation.
		/// </summary>
		private const string SelectedMenuItemSavedStateKey = "SelectedMenuItemSavedStateKey";

		private BleLocationSettingChangedBroadcastReceiver _locationSettingChangedBroadcastReceiver;

		private NavigationView _navigationView;

		private Group _loadingIndicatorGroup;
		private TextView _loadingIndicatorTitleTv;
		private TextView _loadingIndicatorMessageTv;

		/// <summary>
		/// Starts equal to InitiallySelectedMenuItemResourceId, so a first tap on the
		/// paired-devices item is ignored by ShowViewModelForMenuItem.
		/// </summary>
		private int _selectedMenuItemId = Resource.Id.NavigationRootViewPairedDevicesItem;

		protected override int NavigationViewResourceId => Resource.Id.NvvRootView;
		protected override int InitiallySelectedMenuItemResourceId => Resource.Id.NavigationRootViewPairedDevicesItem;
		protected override int MenuDrawerResourceId => Resource.Id.VgRootViewMenuDrawer;
		protected override int OpenMenuDrawerAccessibilityDescriptionResourceId => Resource.String.AccessibilityRootViewMenuDrawerOpenLabel;
		protected override int CloseMenuDrawerAccessibilityDescriptionResourceId => Resource.String.AccessibilityRootViewMenuDrawerClosedLabel;
		protected override int ToolbarResourceId => Resource.Id.TbrRootView;
		protected override int ContentContainerResourceId => Resource.Id.AllContentContainerLayout;

		protected override void OnCreate(Bundle bundle)
		{
			base.OnCreate(bundle);
			// The layout must be set before the FindViewById calls below, or they find nothing.
			SetContentView(Resource.Layout.ViewRootView);

			_navigationView = FindViewById<NavigationView>(NavigationViewResourceId);

			_loadingIndicatorGroup = FindViewById<Group>(Resource.Id.LoadingIndicatorGroup);
			_loadingIndicatorTitleTv = FindViewById<TextView>(Resource.Id.LoadingIndicatorTitleTv);
			_loadingIndicatorMessageTv = FindViewById<TextView>(Resource.Id.LoadingIndicatorMessageTv);

			// The overlay stays hidden until ShowLoadingIndicator is called.
			_loadingIndicatorGroup.Visibility = Android.Views.ViewStates.Gone;
		}

		protected override void OnStart()
		{
			base.OnStart();

			// Registration here pairs with unregistration in OnStop, and each start creates a
			// fresh receiver.
			RegisterLocationSettingsBroadcastReceiver();
		}

		protected override void OnStop()
		{
			UnregisterLocationSettingsBroadcastReceiver();

			base.OnStop();
		}

		protected override void OnRestoreInstanceState(Bundle savedInstanceState)
		{
			base.OnRestoreInstanceState(savedInstanceState);
			// GetInt returns 0 if the key is missing.
			_selectedMenuItemId = savedInstanceState.GetInt(SelectedMenuItemSavedStateKey);
		}

		protected override void OnSaveInstanceState(Bundle outState)
		{
			base.OnSaveInstanceState(outState);
			outState.PutInt(SelectedMenuItemSavedStateKey, _selectedMenuItemId);
		}


		/// <summary>
		/// Back handling runs in this order: close an open drawer, let the current fragment consume
		/// the press, pop a non-root fragment, leave from the paired-devices screen, and otherwise
		/// return to paired devices.
		/// </summary>
		public override void OnBackPressed()
		{
			if (IsMenuDrawerOpen) {
				CloseMenuDrawer();
				return;
			}

			if ((NavigationStack.CurrentFragment as IOnBackPressedListener)?.OnBackPressed() == true) {
				return;
			}

			if (NavigationStack.CanPopFragmentKeepingRootFragment) {
				base.OnBackPressed();
				return;
			}

			if (NavigationStack.CurrentFragment is PairedDevicesView) {
				base.OnBackPressed();
				return;
			}

			SelectNavigationDrawerItemAtPosition(0);
			// Recording the id before executing means a later drawer tap on paired devices is
			// treated as already selected.
			_selectedMenuItemId = Resource.Id.NavigationRootViewPairedDevicesItem;
			ViewModel.ShowPairedDevicesViewCommand.Execute();
		}

		protected override bool ShouldHighlightSelectedMenuItem(IMenuItem menuItem)
		{
			// Clears the check on every drawer item and then returns true.
			DeselectAllNavigationDrawerItems();
			return true;
		}

		protected override void ShowViewModelForMenuItem(IMenuItem menuItem)
		{
			// Tapping the current item does nothing. An id that matches none of the branches below
			// still becomes the selection, but nothing is shown.
			if (menuItem.ItemId == _selectedMenuItemId)
				return;
			_selectedMenuItemId = menuItem.ItemId;

			if (menuItem.ItemId == Resource.Id.NavigationRootViewPairedDevicesItem) {
				ViewModel.ShowPairedDevicesViewCommand.Execute();
			} else if (menuItem.ItemId == Resource.Id.NavigationRootViewPrivacyPolicyItem) {
				ViewModel.ShowPrivacyPolicyViewCommand.Execute();
			} else if (menuItem.ItemId == Resource.Id.NavigationRootViewInstructionsItem) {
				ViewModel.ShowInstructionsViewCommand.Execute();
			} else if (menuItem.ItemId == Resource.Id.TbanRootViewFrgHotlineItem) {
				ViewModel.ShowHotlineViewCommand.Execute();
			} else if (menuItem.ItemId == Resource.Id.TbanRootViewFrgAboutThisAppItem) {
				ViewModel.ShowAboutThisAppViewCommand.Execute();
			}
		}

		/// <summary>
		/// Only these six view-model types are accepted; any other type returns false.
		/// </summary>
		public override bool CanShowRequest(MvxViewModelRequest request)
		{
			var type = request.ViewModelType;
			if (type == typeof(PairedDevicesViewModel))  {
				return true;
			}
			if (type == typeof(ScanDevicesViewModel))  {
				return true;
			}
			if (type == typeof(DeviceDetailViewModel))  {
				return true;
			}
			if (type == typeof(InfoViewModel))  {
				return true;
			}
			if (type == typeof(HotlineSelectCountryViewModel))  {
				return true;
			}
			if (type == typeof(AboutThisAppViewModel))  {
				return true;
			}

			return false;
		}

		protected override bool ShouldClearNavigationStackBeforeShowingRequest(MvxViewModelRequest request, Android.Support.V4.App.Fragment fragment)
		{
			var viewModelType = request.ViewModelType;
			if (viewModelType == typeof(PairedDevicesViewModel)
			    || viewModelType == typeof(HotlineSelectCountryViewModel)
			    || viewModelType == typeof(AboutThisAppViewModel)) {
				return true;
			}
			// An InfoViewModel request with an infoUrlString parameter is pushed onto the current
			// stack; one without that parameter replaces the stack.
			if (viewModelType == typeof(InfoViewModel) && !request.ParameterValues.ContainsKey("infoUrlString")) {
				return true;
			}
			return false;
		}

		public void SetTitle(string title)
		{
			SupportActionBar.Title = title;
		}

		/// <summary>
		/// Valid only after OnCreate, since that is where the three overlay fields are assigned.
		/// </summary>
		public void ShowLoadingIndicator(string title, string message)
		{
			_loadingIndicatorTitleTv.Text = title;
			_loadingIndicatorMessageTv.Text = message;

			_loadingIndicatorGroup.Visibility = Android.Views.ViewStates.Visible;
		}

		public void HideLoadingIndicator()
		{
			_loadingIndicatorGroup.Visibility = Android.Views.ViewStates.Gone;
		}

		private void RegisterLocationSettingsBroadcastReceiver()
		{
			_locationSettingChangedBroadcastReceiver = new BleLocationSettingChangedBroadcastReceiver();
			// ProvidersChangedAction is broadcast when location providers are enabled or disabled.
			RegisterReceiver(_locationSettingChangedBroadcastReceiver, new IntentFilter(LocationManager.ProvidersChangedAction));
		}

		private void UnregisterLocationSettingsBroadcastReceiver()
		{
			UnregisterReceiver(_locationSettingChangedBroadcastReceiver);
		}

		private void SelectNavigationDrawerItemAtPosition(int position)
		{
			DeselectAllNavigationDrawerItems();
			// GetItem indexes top-level menu items, so position 0 is the first drawer entry.
			_navigationView.Menu.GetItem(position).SetChecked(true);
		}

		private void DeselectAllNavigationDrawerItems()
		{
			for (int i = 0; i < _navigationView.Menu.Size(); ++i)
				_navigationView.Menu.GetItem(i).SetChecked(false);
		}
	}
}
