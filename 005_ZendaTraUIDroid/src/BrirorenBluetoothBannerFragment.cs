/*
 * Base fragment for views whose view model derives from AbstractBluetoothViewModel. It binds the
 * view model's three interactions to properties of the fragment and carries out each request on
 * Android. Opening app permission settings launches this app's details page and falls back to a
 * view model command when no activity handles it. Turning on Bluetooth enables the default
 * adapter. Turning on location opens location settings while GPS is off. Each setter moves the
 * handler subscription to the new interaction, and OnDestroyView drops all three subscriptions.
 */
using Android.App;
using Android.Bluetooth;
using Android.Runtime;
using Android.Support.Constraints;
using System;
using Android.Content;
using Android.Locations;
using Android.Net;
using Android.OS;
using Android.Provider;
using Android.Text;
using Android.Util;
using Android.Views;
using Android.Widget;
using MvvmCross.Binding;
using MvvmCross.Binding.BindingContext;
using MvvmCross.Binding.Droid.BindingContext;
using MvvmCross.Core.ViewModels;
using QuasaDex.Core.Droid.Fragging;
using ZendaTra.Core;

namespace ZendaTra.UI.Droid
{
    public class BrirorenBluetoothBannerFragment<TViewModel> : BrirorenBaseFragment<TViewModel>
        where TViewModel : AbstractBluetoothViewModel
    {
        /// <summary>
        /// Hold the currently bound interactions so the setters and OnDestroyView can unsubscribe
        /// the handlers they attached.
        /// </summary>
        private IMvxInteraction _openAppPermissionSettingsInteraction;
        private IMvxInteraction _requestTurnOnBluetoothInteraction;
        private IMvxInteraction _requestTurnOnLocationInteraction;

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            base.OnCreateView(inflater, container, savedInstanceState);

            // Bindings are created on every OnCreateView, and this override returns null, so it
            // yields no view of its own.
            CreateInteractionBindings();
            return null;
        }

        public override void OnDestroyView()
        {
            base.OnDestroyView();

            // Handlers come off when the view is destroyed, so a Requested raised afterwards no
            // longer reaches this fragment. The fields keep their values, and removing an absent
            // handler later does nothing.
            if (_openAppPermissionSettingsInteraction != null)
            {
                _openAppPermissionSettingsInteraction.Requested -= OnOpenAppPermissionSettingsInteractionRequested;
            }

            if (_requestTurnOnBluetoothInteraction != null)
            {
                _requestTurnOnBluetoothInteraction.Requested -= OnRequestTurnOnBluetoothInteractionRequested;
            }

            if (_requestTurnOnLocationInteraction != null)
            {
                _requestTurnOnLocationInteraction.Requested -= OnRequestTurnOnLocationInteractionRequested;
            }
        }

        /*
         * MvxInteractions
         */
        
        public IMvxInteraction OpenAppPermissionSettingsInteraction
        {
            get => _openAppPermissionSettingsInteraction;
            set
            {
                // Unsubscribing from the previous interaction first keeps exactly one handler
                // attached, even when the binding sets the same instance again.
                if (_openAppPermissionSettingsInteraction != null)
                {
                    _openAppPermissionSettingsInteraction.Requested -= OnOpenAppPermissionSettingsInteractionRequested;
                }

                _openAppPermissionSettingsInteraction = value;
                _openAppPermissionSettingsInteraction.Requested += OnOpenAppPermissionSettingsInteractionRequested;
            }
        }

        private void OnOpenAppPermissionSettingsInteractionRequested(object sender, EventArgs args)
        {
            try
            {
                // The package: URI names this app, so the system opens its application-details
                // settings page; request code 0 is passed to StartActivityForResult.
                var intent = new Intent(Settings.ActionApplicationDetailsSettings, Android.Net.Uri.Parse("package:" + Application.Context.PackageName));
                StartActivityForResult(intent, 0);
            }
            catch (ActivityNotFoundException)
            {
                // Reached when no activity can handle the settings intent; the view model decides
                // how to report it.
                ViewModel.UnableToOpenApplicationSettingsCommand.Execute();
            }
        }

        public IMvxInteraction RequestTurnOnBluetoothInteraction
        {
            get => _requestTurnOnBluetoothInteraction;
            set
            {
                if (_requestTurnOnBluetoothInteraction != null)
                {
                    _requestTurnOnBluetoothInteraction.Requested -= OnRequestTurnOnBluetoothInteractionRequested;
                }

                _requestTurnOnBluetoothInteraction = value;
                _requestTurnOnBluetoothInteraction.Requested += OnRequestTurnOnBluetoothInteractionRequested;
            }
        }

        private void OnRequestTurnOnBluetoothInteractionRequested(object sender, EventArgs args)
        {
            var bluetoothAdapter = Android.Bluetooth.BluetoothAdapter.DefaultAdapter;
            // Enables the adapter directly, without asking the user. DefaultAdapter is null on
            // devices without Bluetooth, which have nothing to turn on.
            if (bluetoothAdapter != null && !bluetoothAdapter.IsEnabled)
            {
                bluetoothAdapter.Enable();
            }
        }

        public IMvxInteraction RequestTurnOnLocationInteraction
        {
            get => _requestTurnOnLocationInteraction;
            set
            {
                if (_requestTurnOnLocationInteraction != null)
                {
                    _requestTurnOnLocationInteraction.Requested -= OnRequestTurnOnLocationInteractionRequested;
                }

                _requestTurnOnLocationInteraction = value;
                _requestTurnOnLocationInteraction.Requested += OnRequestTurnOnLocationInteractionRequested;
            }
        }

        private void OnRequestTurnOnLocationInteractionRequested(object sender, EventArgs args)
        {
            var locationManager = (LocationManager) Activity.GetSystemService(Context.LocationService);
            // Location settings open only while the GPS provider is off; with GPS on, the request
            // does nothing.
            if (!locationManager.IsProviderEnabled(LocationManager.GpsProvider))
            {
                Activity.StartActivity(new Intent(Settings.ActionLocationSourceSettings));
            }
        }

        /*
         * Bindings
         */

        private void CreateInteractionBindings()
        {
            // Each binding targets a fragment property, so Apply pushes the view model's
            // interaction objects into the setters above, which subscribe the handlers. From then
            // on, raising Requested on the view model side runs the matching handler.
            var bindingSet = this.CreateBindingSet<BrirorenBluetoothBannerFragment<TViewModel>, TViewModel>();

            bindingSet.Bind<BrirorenBluetoothBannerFragment<TViewModel>>(this)
                      .For(v => v.OpenAppPermissionSettingsInteraction)
                      .To(vm => vm.OpenAppPermissionSettingsInteraction);

            bindingSet.Bind<BrirorenBluetoothBannerFragment<TViewModel>>(this)
                      .For(v => v.RequestTurnOnBluetoothInteraction)
                      .To(vm => vm.RequestTurnOnBluetoothInteraction);
            
            bindingSet.Bind<BrirorenBluetoothBannerFragment<TViewModel>>(this)
                      .For(v => v.RequestTurnOnLocationInteraction)
                      .To(vm => vm.RequestTurnOnLocationInteraction);
            
            // No binding takes effect before Apply.
            bindingSet.Apply();
        }
    }
}
