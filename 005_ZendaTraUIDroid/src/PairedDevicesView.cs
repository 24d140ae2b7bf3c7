/*
 * Fragment for the list of paired devices, built on a Bluetooth banner fragment base. It inflates
 * a bound layout and attaches a PairedDevicesRecyclerViewAdapter, with spacing from
 * DeviceViewItemDecorator. It also forwards the view model's ShowLoadingIndicator flag to the host
 * activity's loading overlay, using the view model's progress title and message.
 */
using Android.OS;
using Android.Views;
using MvvmCross.Binding.BindingContext;
using MvvmCross.Binding.Droid.BindingContext;
using ZendaTra.Core;

namespace ZendaTra.UI.Droid
{
    public class PairedDevicesView : BrirorenBluetoothBannerFragment<PairedDevicesViewModel>
    {
        private bool _showLoadingIndicator;

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            // The view returned by the base call is not used; the layout inflated below replaces
            // it.
            base.OnCreateView(inflater, container, savedInstanceState);

            // The binding is created before inflation, which works because the overlay update
            // reads only ViewModel and Activity, not views from this layout.
            CreateLoadingIndicatorViewBindings();

            var rootView = this.BindingInflate(Resource.Layout.paired_devices_view, container, false);

            var pairedDevicesRecyclerView = rootView.FindViewById<global::MvvmCross.Droid.Support.V7.RecyclerView.MvxRecyclerView>(Resource.Id.paired_device_recycler_view);
            InitializeRecyclerView(pairedDevicesRecyclerView);

            return rootView;
        }

        public bool ShowLoadingIndicator
        {
            get => _showLoadingIndicator;
            set
            {
                _showLoadingIndicator = value;
                // Each set shows or hides the overlay immediately, including the first value the
                // binding applies.
                UpdateLoadingIndicator();
            }
        }

        private void UpdateLoadingIndicator()
        {
            // Without a host that implements ILoadingIndicatorProvidingActivity, the flag is
            // stored but nothing is shown.
            var loadingIndicatorProvider = (this.Activity as ILoadingIndicatorProvidingActivity);
            if (loadingIndicatorProvider != null)
            {
                if (_showLoadingIndicator)
                {
                    loadingIndicatorProvider.ShowLoadingIndicator(ViewModel.ProgressIndicatorTitle, ViewModel.ProgressIndicatorMessage);
                }
                else
                {
                    loadingIndicatorProvider.HideLoadingIndicator();
                }
            }
        }

        private void InitializeRecyclerView(global::MvvmCross.Droid.Support.V7.RecyclerView.MvxRecyclerView recyclerView)
        {
            // The registration makes this fragment's binding context current while the adapter is
            // created, so item views can bind against it.
            using (var bindingContextRegistration = new MvxBindingContextStackRegistration<IMvxAndroidBindingContext>(BindingContext as IMvxAndroidBindingContext))
            {
                var pairedDevicesAdapter = new PairedDevicesRecyclerViewAdapter();
                recyclerView.Adapter = pairedDevicesAdapter;

                // GetDimension returns pixels as a float, and the cast truncates them; for
                // example, 16.8 px becomes 16.
                recyclerView.AddItemDecoration(new DeviceViewItemDecorator(
                    (int)Context.Resources.GetDimension(Resource.Dimension.paired_devices_horizontal_spacing),
                    (int)Context.Resources.GetDimension(Resource.Dimension.paired_devices_vertical_spacing)));
            }
        }

        private void CreateLoadingIndicatorViewBindings()
        {
            var bindingSet = this.CreateBindingSet<PairedDevicesView, PairedDevicesViewModel>();

            bindingSet.Bind(this)
                .For(v => v.ShowLoadingIndicator)
                .To(vm => vm.ShowLoadingIndicator);

            bindingSet.Apply();
        }
    }
}
