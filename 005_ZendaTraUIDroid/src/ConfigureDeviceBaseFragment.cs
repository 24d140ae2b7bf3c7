/*
 * Base for the device-configuration screens that makes the fragment's own Toolbar the activity's
 * support action bar each time the fragment starts. Subclasses give the toolbar view id and the
 * up-button icon through two abstract ids. The title is taken straight from the view model instead
 * of through the binding in the base class.
 */
using Android.Support.V7.App;
using Android.Support.V7.Widget;
using QuasaDex.Core.Droid;
using ZendaTra.Core;

namespace ZendaTra.UI.Droid
{
    public abstract class ConfigureDeviceBaseFragment<TViewModel> : BrirorenBaseFragment<TViewModel> where TViewModel : AbstractBrirorenBaseViewModel
    {
        protected abstract int ToolbarResourceId { get; }
        protected abstract int UpButtonDrawableId { get; }
        
        public override void OnCreate(Android.OS.Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
        }

        public override Android.Views.View OnCreateView(Android.Views.LayoutInflater inflater, Android.Views.ViewGroup container, Android.OS.Bundle savedInstanceState)
        {
            return base.OnCreateView(inflater, container, savedInstanceState);
        }

        public override void OnStart()
        {
            base.OnStart();

            SetupToolbar();
        }

        private void SetupToolbar()
        {
            // This runs from OnStart, after OnCreateView has produced View, so the lookup has a
            // view hierarchy to search.
            var toolbar = View.FindViewById<Toolbar>(ToolbarResourceId);

            // The cast throws if the host is not an AppCompatActivity.
            var activity = (AppCompatActivity)Activity;

            activity.SetSupportActionBar(toolbar);

            activity.SupportActionBar.SetDisplayHomeAsUpEnabled(true);
            activity.SupportActionBar.SetHomeAsUpIndicator(UpButtonDrawableId);
            // The title is read once on each start and is not updated here when the view model's
            // title changes later.
            activity.SupportActionBar.Title = ViewModel.ToolbarTitle;
        }
    }
}
