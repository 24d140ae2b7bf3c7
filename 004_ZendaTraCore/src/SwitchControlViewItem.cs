/*
 * Data for a list row with a title, an on/off state and a command to run when the switch is
 * toggled; it holds no logic.
 */
using MvvmCross.Core.ViewModels;

namespace ZendaTra.Core
{
    public class SwitchControlViewItem : BaseViewItem
    {
        public SwitchControlViewItem()
        {
        }

        public string Title
        {
            get;
            set;
        }

        public bool IsOn
        {
            get;
            set;
        }

        public IMvxCommand SwitchToggleCommand
        {
            get;
            set;
        }
    }
}
