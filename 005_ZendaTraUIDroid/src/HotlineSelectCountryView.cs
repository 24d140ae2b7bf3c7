/*
 * Inflates the bound country-selection layout and adds dividers between the rows of its recycler
 * view.
 */
using Android.OS;
using Android.Support.V7.Widget;
using Android.Views;
using MvvmCross.Binding.BindingContext;
using MvvmCross.Binding.Droid.BindingContext;
using ZendaTra.Core;

namespace ZendaTra.UI.Droid
{
    public class HotlineSelectCountryView : BrirorenBaseFragment<HotlineSelectCountryViewModel>
    {
        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            base.OnCreateView(inflater, container, savedInstanceState);

            var view = this.BindingInflate(Resource.Layout.hotline_select_country, container, false);

            // With Vertical, the decoration draws a line below each item of a vertically laid out
            // list. It is added once to each freshly inflated recycler view.
            var dividerItemDecoration = new DividerItemDecoration(Context, DividerItemDecoration.Vertical);
            view.FindViewById<MvvmCross.Droid.Support.V7.RecyclerView.MvxRecyclerView>(Resource.Id.fragment_hotline_select_country_recycler_view).AddItemDecoration(dividerItemDecoration);

            return view;
        }
    }
}
