/*
 * Fragment for a paired device's details. It inflates the detail layout, gives the recycler view a
 * PairedDeviceDetailRecyclerViewAdapter, and offers a delete menu item that runs the view model's
 * DeleteDeviceCommand. It also binds its own IsMeasurementInitializationInProgress property to the
 * view model's. Each time that property is set, the activity's loading indicator is shown or
 * hidden.
 */
using Android.OS;
using Android.Views;
using ZendaTra.Core;
using MvvmCross.Binding.BindingContext;
using MvvmCross.Binding.Droid.BindingContext;
using System.Linq.Expressions;
using MvvmCross.Droid.Support.V7.RecyclerView;

namespace ZendaTra.UI.Droid
{
    public class PairedDeviceDetailView : BrirorenBluetoothBannerFragment<DeviceDetailViewModel>
    {
        private bool _isMeasurementInitializationInProgress;
      
        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            // The base view is not used. This fragment returns the view it inflates below.
            base.OnCreateView(inflater, container, savedInstanceState);

            // Sets up the binding that drives the loading indicator through the property below.
            CreateLoadingIndicatorViewBindings();

            // Without HasOptionsMenu, OnCreateOptionsMenu would not be called and the delete item
            // would not appear.
            HasOptionsMenu = true;
            var view = this.BindingInflate(Resource.Layout.fragment_paired_device_detail, container, false);
            InitializeRecyclerView(view.FindViewById<MvxRecyclerView>(Resource.Id.resident_type_list));

            return view;
        }

        public override void OnCreateOptionsMenu(IMenu menu, MenuInflater inflater)
        {
            inflater.Inflate(Resource.Menu.menu_delete, menu);

            base.OnCreateOptionsMenu(menu, inflater);
        }

        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            if (item.ItemId == Resource.Id.menu_delete)
            {
                // Returning true marks the menu item as handled, so it is not passed on to the
                // base class.
                ViewModel.DeleteDeviceCommand.Execute();
                return true;
            }

            return base.OnOptionsItemSelected(item);
        }

        public bool IsMeasurementInitializationInProgress
        {
            get { return _isMeasurementInitializationInProgress; }
            // Every set refreshes the indicator, even when the value is unchanged.
            set
            {
                _isMeasurementInitializationInProgress = value;
                UpdateLoadingIndicator();
            }
        }

        private void UpdateLoadingIndicator()
        {
            // Only activities that implement ILoadingIndicatorProvidingActivity show the
            // indicator. With any other activity, nothing happens.
            if (Activity is ILoadingIndicatorProvidingActivity baseActivity)
            {
                if (_isMeasurementInitializationInProgress)
                {
                    // The title and message shown with the indicator come from the view model.
                    baseActivity.ShowLoadingIndicator(ViewModel.InitializeMeasurementLoadingTitle, ViewModel.InitializeMeasurementLoadingMessage);
                }
                else
                {
                    baseActivity.HideLoadingIndicator();
                }
            }
        }

        private void InitializeRecyclerView(MvxRecyclerView recyclerView)
        {
            // The adapter is created while this fragment's binding context is registered on the
            // stack. The using block removes the registration when it ends.
            using (new MvvmCross.Binding.BindingContext.MvxBindingContextStackRegistration<IMvxAndroidBindingContext>(BindingContext as IMvxAndroidBindingContext))
            {
                var adapter = new PairedDeviceDetailRecyclerViewAdapter();

                recyclerView.Adapter = adapter;
            }
        }

        private void CreateLoadingIndicatorViewBindings()
        {
            var bindingSet = this.CreateBindingSet<PairedDeviceDetailView, DeviceDetailViewModel>();
            // Connects the view model's flag to this fragment's property, whose setter updates the
            // loading indicator.
            bindingSet.Bind(this).For(v => v.IsMeasurementInitializationInProgress).To(vm => vm.IsMeasurementInitializationInProgress);
            bindingSet.Apply();
        }
    }
}
