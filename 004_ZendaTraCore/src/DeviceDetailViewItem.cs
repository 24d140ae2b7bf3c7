/*
 * Extends the device list item with a bottle image URL, bottle type text and localized section
 * titles for a detail screen. While State is either of the two WithoutConfiguration values, the
 * bottle type, percent and kg display strings all return the DeviceDetailNoValue resource in place
 * of the stored or base values. The battery string fills a resource template with the battery
 * percentage.
 */
using QuasaDex.Resources.Core;

namespace ZendaTra.Core
{
    public class DeviceDetailViewItem : DeviceViewItem
    {
        /// <summary>
        /// Always holds the value last assigned; only the getter decides whether it is shown or
        /// masked by the no-value text.
        /// </summary>
        private string _bottleTypeText;
        public DeviceDetailViewItem(
            string id,
            string name,
            int gasLevelInPercent,
            float gasLevelInKg,
            int batteryLevelInPercent,
            string lastUpdatedTimestamp,
            DeviceViewItemState state,
            MeasurementQuality measurementQuality,
            SignalStrength signalStrength,
            string bottleImageUrl,
            string bottleTypeText
        ) : base(
            id,
            name,
            gasLevelInPercent,
            gasLevelInKg,
            batteryLevelInPercent,
			lastUpdatedTimestamp,
            state,
            measurementQuality,
            signalStrength
        )
        {
            BottleImageUrl = bottleImageUrl;
            // Assigned through the setter, so a change notification for BottleTypeText is raised
            // during construction too.
            BottleTypeText = bottleTypeText;
        }

        public string LevelTitleString { get { return NMResources.GetString("DeviceDetailLevelTitle"); } }

        public string WeightTitleString { get { return NMResources.GetString("DeviceDetailWeightTitle"); } }

        public string BatteryTitleString { get { return NMResources.GetString("DeviceDetailBatteryTitle"); } }

        public string BottleImageUrl { get; set; }

        public string BottleTypeText
        {
            get
            {
                // Either unconfigured state, in range or out of range, masks the stored text.
                if(State == DeviceViewItemState.InRangeWithoutConfiguration || State == DeviceViewItemState.OutOfRangeWithoutConfiguration)
                {
                    return NMResources.GetString("DeviceDetailNoValue");
                }
                return _bottleTypeText;
            }
            set
            {
                _bottleTypeText = value;
                RaisePropertyChanged(() => BottleTypeText);
            }
        }

        public override string GasLevelInPercentDisplayString
        {
            get
            {
                if (State == DeviceViewItemState.InRangeWithoutConfiguration || State == DeviceViewItemState.OutOfRangeWithoutConfiguration)
                {
                    return NMResources.GetString("DeviceDetailNoValue");
                }
                // With a configuration the base class formatting is used unchanged.
                return base.GasLevelInPercentDisplayString;
            }
        }

        public override string GasLevelInKgDisplayString
        {
            get
            {
                if (State == DeviceViewItemState.InRangeWithoutConfiguration || State == DeviceViewItemState.OutOfRangeWithoutConfiguration)
                {
                    return NMResources.GetString("DeviceDetailNoValue");
                }
                return base.GasLevelInKgDisplayString;
            }
        }

        /// <summary>
        /// The template goes through string.Format with the percentage as argument {0}; for a
        /// template "{0} %" and 80 this gives "80 %".
        /// </summary>
        public string BatteryLevelString { get { return string.Format(NMResources.GetString("PairedDevicesLevelControlPercentTemplate"), BatteryLevelInPercent); } }
    }
}
