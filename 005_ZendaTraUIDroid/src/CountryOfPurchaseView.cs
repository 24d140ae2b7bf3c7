/*
 * Fragment that lists countries of purchase in a recycler view bound from its layout and adds a
 * vertical divider between the rows. It supplies the toolbar id and close icon that the
 * configuration base class uses to set up the action bar.
 */
using Android.OS;
using Android.Support.V7.Widget;
using Android.Views;
using MvvmCross.Binding.Droid.BindingContext;
using MvvmCross.Droid.Support.V7.RecyclerView;
using ZendaTra.Core;

namespace ZendaTra.UI.Droid
{
    public class CountryOfPurchaseView : ConfigureDeviceBaseFragment<CountryOfPurchaseViewModel>
    {
        private RecyclerView _dividedRecyclerView;

        public CountryOfPurchaseView()
        {
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            // Only the side effect of the base call, the toolbar title binding, is kept. The view
            // it returns is replaced by the layout inflated below.
            base.OnCreateView(inflater, container, savedInstanceState);

            var rootView = this.BindingInflate(Resource.Layout.country_of_purchase_view, container, false);
            
            return rootView;
        }

        public override void OnStart()
        {
            base.OnStart();

            // The recycler view is looked up on every start because the view may have been
            // recreated since the last one. A recreated view has a new recycler view, which then
            // gets its own divider.
            var recyclerView = View.FindViewById<RecyclerView>(Resource.Id.recyler_view);
            // OnStart can run several times per view (e.g. after returning from background), so the
            // divider decoration is added only once to each recycler view.
            if (recyclerView != _dividedRecyclerView)
            {
                recyclerView.AddItemDecoration(new DividerItemDecoration(recyclerView.Context, DividerItemDecoration.Vertical));
                _dividedRecyclerView = recyclerView;
            }
        }

        protected override int ToolbarResourceId => Resource.Id.select_country_toolbar;
        protected override int UpButtonDrawableId => Resource.Drawable.icon_close_24;
    }
}
