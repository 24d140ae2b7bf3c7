/*
 * Shows the about-this-app screen as a bound fragment with a recycler view and watches the root
 * view for a hidden gesture. Three four-finger taps, each within 500 ms of the one before, run the
 * view model's ShowDeviceIdCommand. The tap count and the last tap time live on the fragment
 * instance across touch events.
 */
using Android.Content.Res;
using Android.Graphics;
using Android.OS;
using Android.Support.V4.Content.Res;
using Android.Support.V7.Widget;
using Android.Views;
using MvvmCross.Binding.BindingContext;
using MvvmCross.Binding.Droid.BindingContext;
using MvvmCross.Droid.Support.V7.RecyclerView;
using ZendaTra.Core;

namespace ZendaTra.UI.Droid
{
    public class AboutThisAppView : BrirorenBaseFragment<AboutThisAppViewModel>, View.IOnTouchListener
    {
        private const int FourFingerTapTimeLimitInMs = 500;
        private int _fourFingerTapCount;
        private long _lastFourFingerTapTime;

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            base.OnCreateView(inflater, container, savedInstanceState);

            var view = this.BindingInflate(Resource.Layout.about_this_app, container, false);
            view.SetOnTouchListener(this);

            var recyclerView = view.FindViewById<MvxRecyclerView>(Resource.Id.fragment_about_this_app_recycler_view);
            InitializeRecyclerView(recyclerView);

            return view;
        }

        private void InitializeRecyclerView(MvxRecyclerView recyclerView)
        {
            // The adapter is built while the fragment's binding context is pushed on the
            // binding-context stack, so its constructor can pick that context up; disposing the
            // registration pops it again.
            using (var bindingContext = new MvxBindingContextStackRegistration<IMvxAndroidBindingContext>(BindingContext as IMvxAndroidBindingContext))
            {
                var recyclerViewAdapter = new AboutThisAppRecyclerViewAdapter();

                recyclerView.Adapter = recyclerViewAdapter;
            }
        }

        public bool OnTouch(View v, MotionEvent e)
        {
            // A four-finger tap is counted once, when the first of the four touching fingers
            // lifts.
            if (e.PointerCount == 4 && e.ActionMasked == MotionEventActions.PointerUp)
            {
                // Example: taps at 1000, 1300 and 1600 ms give counts 1, 2 and 3 and run the
                // command; any gap over 500 ms restarts the count at 1.
                if (e.EventTime - _lastFourFingerTapTime <= FourFingerTapTimeLimitInMs)
                {
                    _fourFingerTapCount++;

                    if (_fourFingerTapCount == 3)
                    {
                        ViewModel.ShowDeviceIdCommand.Execute();
                        _fourFingerTapCount = 0;
                    }
                }
                else
                {
                    _fourFingerTapCount = 1;
                }

                _lastFourFingerTapTime = e.EventTime;
            }

            return true;
        }
    }
}
