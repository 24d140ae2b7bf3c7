/*
 * Prepares a page URL and a toolbar title for an info screen that MvvmCross initializes through
 * one of two Init overloads. The Input overload picks the privacy-policy or instructions URL from
 * the URL provider by InfoType; the string overload takes a ready URL, such as the one sent by the
 * hotline country picker, and uses a service title. InfoUrlString raises a property change when
 * set, while the toolbar title sits in a plain field that ToolbarTitle returns.
 */
using MvvmCross.Core.ViewModels;
using QuasaDex.Resources.Core;

namespace ZendaTra.Core
{
    public class InfoViewModel : AbstractBrirorenBaseViewModel
    {
        private readonly IUrlProviderService _urlProviderService;

        private string _toolbarTitle;

        private string _infoUrlString;

        public InfoViewModel(IUrlProviderService urlProviderService)
        {
            _urlProviderService = urlProviderService;
        }

        /// <summary>
        /// A null input, or an InfoType other than PrivacyPolicy and Instructions, changes neither
        /// the URL nor the title, so both stay null unless set before.
        /// </summary>
        public void Init(Input input)
        {
            if (input != null)
            {
                if (input.InfoTypesValue == InfoViewItem.InfoType.PrivacyPolicy)
                {
                    InfoUrlString = _urlProviderService.GetPrivacyPolicyUrl();

                    _toolbarTitle = NMResources.GetString("InfoViewModelPrivacyPolicyToolbarTitle");
                }
                else if (input.InfoTypesValue == InfoViewItem.InfoType.Instructions)
                {
                    InfoUrlString = _urlProviderService.GetInstructionsUrl();

                    _toolbarTitle = NMResources.GetString("InfoViewModelInstructionsToolbarTitle");
                }
            }
        }

        public void Init(string infoUrlString)
        {
            // A null or empty string is ignored and leaves the URL and title unchanged.
            if (!string.IsNullOrEmpty(infoUrlString))
            {
                InfoUrlString = infoUrlString;

                // Every URL passed in this way gets the same title, whichever country it came
                // from.
                _toolbarTitle = NMResources.GetString("InfoViewModelServiceToolbarTitle");
            }
        }


        protected override string ViewModelName
        {
            get
            {
                return "InfoViewModel";
            }
        }

        public override string ToolbarTitle
        {
            get
            {
                return _toolbarTitle;
            }
        }

        public string InfoUrlString
        {
            get
            {
                return _infoUrlString;
            }

            set
            {
                _infoUrlString = value;
                RaisePropertyChanged(() => InfoUrlString);
            }
        }

        /// <summary>
        /// Navigation parameter for the InfoType overload of Init.
        /// </summary>
        public class Input
        {
            /// <summary>
            /// Leaves InfoTypesValue at the enum's default value.
            /// </summary>
            public Input()
            {
            }

            public Input(InfoViewItem.InfoType infoTypesValue)
            {
                InfoTypesValue = infoTypesValue;
            }

            public InfoViewItem.InfoType InfoTypesValue
            {
                get;
                private set;
            }
        }
    }
}
