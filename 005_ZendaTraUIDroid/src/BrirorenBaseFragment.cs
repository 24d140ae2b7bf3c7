/*
 * Base fragment for the app's screens that keeps the host activity's toolbar title in step with
 * the view model's ToolbarTitle. OnCreateView applies a binding from the view model to the
 * ToolbarTitle property, and that property's setter pushes the title to the activity. OnResume
 * pushes it again, so a fragment that becomes visible once more restores its own title.
 */
using MvvmCross.Binding.BindingContext;
using QuasaDex.Core.Droid;
using ZendaTra.Core;

namespace ZendaTra.UI.Droid
{
    public abstract class BrirorenBaseFragment<TViewModel> : NMSupportFragment<TViewModel> where TViewModel : AbstractBrirorenBaseViewModel
    {
        private string _toolbarTitle;

        public string ToolbarTitle
        {
            get => _toolbarTitle;
            set
            {
                _toolbarTitle = value;
                // This runs on every set, including the first value the binding delivers.
                UpdateToolbarTitle();
            }
        }

        public override Android.Views.View OnCreateView(Android.Views.LayoutInflater inflater, Android.Views.ViewGroup container, Android.OS.Bundle savedInstanceState)
        {
            var rootView = base.OnCreateView(inflater, container, savedInstanceState);
            CreateViewBindings();
            return rootView;
        }

        public override void OnResume()
        {
            base.OnResume();
            UpdateToolbarTitle();
        }

        private void UpdateToolbarTitle()
        {
            // If the activity does not implement IToolbarProvidingActivity, this is null and the
            // title is not shown anywhere.
            var toolbarProvidingActivity = this.Activity as IToolbarProvidingActivity;
            toolbarProvidingActivity?.SetTitle(ToolbarTitle);
        }

        /// <summary>
        /// An override that does not call base leaves ToolbarTitle unbound.
        /// </summary>
        protected virtual void CreateViewBindings()
        {
            var bindingSet = this.CreateBindingSet<BrirorenBaseFragment<TViewModel>, TViewModel>();

            bindingSet.Bind(this)
                .For(v => v.ToolbarTitle)
                .To(vm => vm.ToolbarTitle);

            bindingSet.Apply();
        }
    }
}
