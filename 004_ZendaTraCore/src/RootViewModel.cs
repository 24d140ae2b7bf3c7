/*
 * Navigation root that opens the paired-devices screen on start and exposes commands that open the
 * other top-level screens.
 */
using MvvmCross.Core.ViewModels;
using QuasaDex.Core.Core;

namespace ZendaTra.Core
{
    public class RootViewModel : NMViewModel
    {
        public RootViewModel()
        {
        }

        /// <summary>
        /// base.Start runs first, so the base view model has finished starting before navigation to
        /// the paired-devices screen begins.
        /// </summary>
        public override void Start()
        {
                base.Start();

                ShowViewModel<PairedDevicesViewModel>();
            
        }

        /// <summary>
        /// Each of these getters builds a new MvxCommand on every read rather than caching one.
        /// </summary>
        public IMvxCommand ShowPairedDevicesViewCommand
        {
            get { return new MvxCommand(() => ShowViewModel<PairedDevicesViewModel>()); }
        }

        public IMvxCommand ShowPrivacyPolicyViewCommand
        {
            // The privacy-policy and instructions commands open the same InfoViewModel and differ
            // only in the InfoType passed in its Input.
            get { return new MvxCommand(() => { ShowViewModel<InfoViewModel>(new InfoViewModel.Input(InfoViewItem.InfoType.PrivacyPolicy)); }); }
        }

        public IMvxCommand ShowInstructionsViewCommand
        {
            get { return new MvxCommand(() => { ShowViewModel<InfoViewModel>(new InfoViewModel.Input(InfoViewItem.InfoType.Instructions)); }); }
        }

        public IMvxCommand ShowHotlineViewCommand
        {
            get { return new MvxCommand(() => ShowViewModel<HotlineSelectCountryViewModel>()); }
        }

        public IMvxCommand ShowAboutThisAppViewCommand
        {
            get { return new MvxCommand(() => ShowViewModel<AboutThisAppViewModel>()); }
        }
    }
}
