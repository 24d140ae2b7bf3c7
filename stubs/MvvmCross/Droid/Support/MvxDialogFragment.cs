// Stand-in for MvvmCross 5's Support.V4 dialog fragment (not served here): a dialog fragment with
// a binding context over its activity's inflater, for BindingInflate in OnCreateDialog, whose data
// context is the view model. The app's pickers and QuasaDex's MvxDialogFragment build on it.
using Android.OS;
using Android.Support.V4.App;
using Android.Views;
using MvvmCross.Binding.BindingContext;
using MvvmCross.Binding.Droid.BindingContext;
using MvvmCross.Core.ViewModels;
using MvvmCross.Core.Views;

namespace MvvmCross.Droid.Support.V4
{
    public class MvxDialogFragment : DialogFragment, IMvxView, IMvxBindingContextOwner, IMvxLayoutInflaterHolder
    {
        public IMvxBindingContext BindingContext { get; set; }

        public IMvxViewModel ViewModel
        {
            get { return BindingContext?.DataContext as IMvxViewModel; }
            set
            {
                EnsureBindingContextSet(null);
                BindingContext.DataContext = value;
            }
        }

        /// <summary>Makes the binding context (inflating with the activity's inflater) unless there is one.</summary>
        public void EnsureBindingContextSet(Bundle savedInstanceState)
        {
            if (BindingContext == null)
            {
                BindingContext = new MvxAndroidBindingContext(Activity, this);
            }
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            EnsureBindingContextSet(savedInstanceState);
            return base.OnCreateView(inflater, container, savedInstanceState);
        }

        public override void OnDestroyView()
        {
            base.OnDestroyView();
            BindingContext?.ClearAllBindings();
        }
    }
}

namespace MvvmCross.Droid.Shared.Presenter
{
    // NMAndroidSetup imports this (MvvmCross 4) namespace and uses nothing from it.
    internal static class NamespacePlaceholder
    {
    }
}

namespace MvvmCross.Droid.Shared.Fragments
{
    // NMSupportFragment imports this (MvvmCross 4) namespace; its fragment view lives in 006.
    internal static class NamespacePlaceholder
    {
    }
}
