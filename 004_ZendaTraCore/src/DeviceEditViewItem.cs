/*
 * Holds the edit and measurement commands plus two visibility flags for one list row, along with
 * two localized button titles. Each flag setter raises a property change, so bound buttons follow
 * whenever the owning view model toggles them.
 */
using MvvmCross.Core.ViewModels;
using QuasaDex.Resources.Core;

namespace ZendaTra.Core
{
	public class DeviceEditViewItem : BaseViewItem
	{
        private bool _showEditButton;
        private bool _showInitializeMeasurementButton;

        public string EditCylinderTitleString { get { return NMResources.GetString("DeviceDetailEditCylinder"); } }

        public string ChangeCylinderTitleString { get { return NMResources.GetString("DeviceDetailChangeCylinder"); } }

        /// <summary>
        /// Assigned by the owner after construction; this item never creates or runs the commands
        /// itself.
        /// </summary>
        public IMvxCommand EditCylinderCommand { get; set; }

        public IMvxCommand InitializeMeasurementCommand { get; set; }

        public bool ShowEditButton
        {
            get { return _showEditButton;  }
            set
            {
                _showEditButton = value;
                RaisePropertyChanged(() => ShowEditButton);
            }
        }

        public bool ShowInitializeMeasurementButton
        {
            get { return _showInitializeMeasurementButton; }
            set
            {
                _showInitializeMeasurementButton = value;
                RaisePropertyChanged(() => ShowInitializeMeasurementButton);
            }
        }
	}
}
