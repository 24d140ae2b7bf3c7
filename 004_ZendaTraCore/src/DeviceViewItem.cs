using System.Globalization;
using QuasaDex.Resources.Core;

namespace ZendaTra.Core
{
    /// <summary>
    /// Row of one paired sensor: its last readings, range/configuration state and signal. Only
    /// State and SignalStrength change after creation; new readings replace the whole row.
    /// </summary>
    public class DeviceViewItem : BaseViewItem
    {
        private DeviceViewItemState _state;
        private SignalStrength _signalStrength;

        public DeviceViewItem(
            string id,
            string name,
            int gasLevelInPercent,
            float gasLevelInKg,
            int batteryLevelInPercent,
            string lastUpdatedTimestamp,
            DeviceViewItemState state,
            MeasurementQuality measurementQuality,
            SignalStrength signalStrength)
        {
            Id = id;
            Name = name;
            GasLevelInPercent = gasLevelInPercent;
            GasLevelInKg = gasLevelInKg;
            BatteryLevelInPercent = batteryLevelInPercent;
            LastUpdatedTimestamp = lastUpdatedTimestamp;
            _state = state;
            _signalStrength = signalStrength;
        }

        /// <summary>
        /// The device Guid in "D" format.
        /// </summary>
        public string Id { get; private set; }

        public string Name { get; private set; }

        public int GasLevelInPercent { get; private set; }

        public float GasLevelInKg { get; private set; }

        public int BatteryLevelInPercent { get; private set; }

        public string LastUpdatedTimestamp { get; private set; }

        public DeviceViewItemState State
        {
            get { return _state; }
            set
            {
                _state = value;
                RaisePropertyChanged(() => State);
            }
        }

        public SignalStrength SignalStrength
        {
            get { return _signalStrength; }
            set
            {
                _signalStrength = value;
                RaisePropertyChanged(() => SignalStrength);
            }
        }

        /// <summary>
        /// Battery bucket by the TlcConstants limits: from 75 % Full, from 50 % ThreeQuarters,
        /// from 11 % OneQuarter, below that Low.
        /// </summary>
        public BatteryLevel BatteryLevel
        {
            get
            {
                if (BatteryLevelInPercent >= TlcConstants.BatteryLevelFullLimit)
                {
                    return BatteryLevel.Full;
                }
                if (BatteryLevelInPercent >= TlcConstants.BatteryLevelThreeQuartersLimit)
                {
                    return BatteryLevel.ThreeQuarters;
                }
                if (BatteryLevelInPercent >= TlcConstants.BatteryLevelOneQuarterLimit)
                {
                    return BatteryLevel.OneQuarter;
                }
                return BatteryLevel.Low;
            }
        }

        public virtual string GasLevelInPercentDisplayString => string.Format(NMResources.GetString("PairedDevicesLevelControlPercentTemplate"), GasLevelInPercent);

        public virtual string GasLevelInKgDisplayString => string.Format(CultureInfo.CurrentCulture, "{0:0.0} kg", GasLevelInKg);
    }
}
