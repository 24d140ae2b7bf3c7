/*
 * Fragment for the device scan screen. All of its content and bindings come from the
 * scan_devices_view layout, while the base class keeps the toolbar title bound.
 */
using Android.Content;
using Android.OS;
using Android.Views;
using MvvmCross.Binding.Droid.BindingContext;
using MvvmCross.Droid.Support.V7.RecyclerView;
using ZendaTra.Core;

namespace ZendaTra.UI.Droid
{
    public class ScanDevicesView : BrirorenBaseFragment<ScanDevicesViewModel>
    {
        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            // The view returned by the base call is discarded, and the bound layout below replaces
            // it.
            base.OnCreateView(inflater, container, savedInstanceState);

            var rootView = this.BindingInflate(Resource.Layout.scan_devices_view, container, false);

            return rootView;
        }
    }
}
