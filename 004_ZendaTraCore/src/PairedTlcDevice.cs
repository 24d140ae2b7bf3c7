/*
 * Holds one paired device's readings, bottle data and device-information strings, filled by one of
 * two constructors. The shorter constructor takes only the measurement fields. The Json.NET-marked
 * constructor also takes the version, serial number and system id values. Neither constructor sets
 * CountryCode. Id, Name, Temperature and BottleType have private setters, so only the constructors
 * set them; the other properties can be updated in place.
 */
using System;
using Newtonsoft.Json;

namespace ZendaTra.Core
{
    public class PairedTlcDevice
    {
        /// <summary>
        /// Leaves FirmwareVersion, HardwareVersion, SerialNumber and SystemId null and
        /// DatabaseVersion at 0 until they are set through their public setters.
        /// </summary>
        public PairedTlcDevice(
            Guid id,
            string name,
            int gasLevelInPercent,
            int gasLevelInGram,
            int batteryLevel,
            int temperature,
            int bottleType,
            MeasurementQuality measurementQuality,
            SignalStrength signalStrength,
            DateTime? lastUpdatedTimeStamp,
            int bottleWeightInGram)
        {
            Id = id;
            Name = name;
            GasLevelInPercent = gasLevelInPercent;
            GasLevelInGram = gasLevelInGram;
            BatteryLevel = batteryLevel;
            Temperature = temperature;
            BottleType = bottleType;
            MeasurementQuality = measurementQuality;
            SignalStrength = signalStrength;
            LastUpdatedTimeStamp = lastUpdatedTimeStamp;
            BottleWeightInGram = bottleWeightInGram;
        }

        /// <summary>
        /// Json.NET uses this constructor when deserializing and matches each parameter to a JSON
        /// property by name, so renaming a parameter stops that value from loading.
        /// </summary>
        [JsonConstructor]
        public PairedTlcDevice(
            Guid id,
            string name,
            int gasLevelInPercent,
            int gasLevelInGram,
            int batteryLevel,
            int temperature,
            int bottleType,
            MeasurementQuality measurementQuality,
            SignalStrength signalStrength,
            DateTime? lastUpdatedTimeStamp,
            string firmwareVersion,
            string hardwareVersion,
            int databaseVersion,
            int bottleWeightInGram,
            string serialNumber,
            string systemId)
        {
            Id = id;
            Name = name;
            GasLevelInPercent = gasLevelInPercent;
            GasLevelInGram = gasLevelInGram;
            BatteryLevel = batteryLevel;
            Temperature = temperature;
            BottleType = bottleType;
            MeasurementQuality = measurementQuality;
            SignalStrength = signalStrength;
            LastUpdatedTimeStamp = lastUpdatedTimeStamp;
            FirmwareVersion = firmwareVersion;
            HardwareVersion = hardwareVersion;
            DatabaseVersion = databaseVersion;
            BottleWeightInGram = bottleWeightInGram;
            SerialNumber = serialNumber;
            SystemId = systemId;
        }

        public Guid Id { get; private set; }

        public string Name { get; private set; }

        public int GasLevelInPercent { get; set; }

        public int GasLevelInGram { get; set; }

        public int BatteryLevel { get; set; }

        public int Temperature { get; private set; }

        public int BottleType { get; private set; }

        public MeasurementQuality MeasurementQuality { get; set; }

        /// <summary>
        /// Json.NET leaves this property out when writing a device, so JSON made from a device has
        /// no signal strength and reading it back gives the enum's default.
        /// </summary>
        [JsonIgnore]
        public SignalStrength SignalStrength { get; set; }

        public DateTime? LastUpdatedTimeStamp { get; set; }

        /// <summary>
        /// No constructor sets this, so it stays null until assigned; Json.NET can still fill it
        /// after construction because its setter is public.
        /// </summary>
        public string CountryCode { get; set; }

        public string FirmwareVersion { get; set; }

        public string HardwareVersion { get; set; }

        public int DatabaseVersion { get; set; }

        public int BottleWeightInGram { get; set; }

        public string SerialNumber { get; set; }

        public string SystemId { get; set; }
        
    }
}
