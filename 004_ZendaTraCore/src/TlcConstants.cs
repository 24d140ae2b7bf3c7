/*
 * Holds shared identifiers for services and characteristics, plus numeric limits for gas level,
 * bottle type and battery level. The Guid fields are parsed with ParseExact in the "D" format when
 * the class is first used. A malformed literal therefore throws during type initialization, and
 * the first access to any member fails with a TypeInitializationException.
 */
using System;

namespace ZendaTra.Core
{
    public static class TlcConstants
    {
        /// <summary>
        /// This service id and the custom characteristic ids below differ only in the last two hex
        /// digits of their first group, for example 22BFA601 for the service and 22BFA610 for
        /// measurement data.
        /// </summary>
        public static readonly Guid MiretoI1ServiceGuid = Guid.ParseExact(input: "22BFA601-6AFE-4CC5-B3FF-3E140BAEDEB6", format: "D");
        /// <summary>
        /// This id and the four characteristic ids further down follow the standard Bluetooth base
        /// UUID form 0000xxxx-0000-1000-8000-00805F9B34FB, where only the 16-bit value in the first
        /// group changes.
        /// </summary>
        public static readonly Guid DeviceInformationServiceGuid = Guid.ParseExact(input: "0000180A-0000-1000-8000-00805F9B34FB", format: "D");

        public static readonly Guid PasswordCharacteristicGuid = Guid.ParseExact(input: "22BFA619-6AFE-4CC5-B3FF-3E140BAEDEB6", format: "D");
        public static readonly Guid DeviceNameCharacteristicGuid = Guid.ParseExact(input: "22BFA612-6AFE-4CC5-B3FF-3E140BAEDEB6", format: "D");
        public static readonly Guid StoreNvCharacteristicGuid = Guid.ParseExact(input: "22BFA617-6AFE-4CC5-B3FF-3E140BAEDEB6", format: "D");
        public static readonly Guid BottleTypeCharacteristicGuid = Guid.ParseExact(input: "22BFA613-6AFE-4CC5-B3FF-3E140BAEDEB6", format: "D");
        public static readonly Guid HeightCharacteristicGuid = Guid.ParseExact(input: "22BFA614-6AFE-4CC5-B3FF-3E140BAEDEB6", format: "D");
        public static readonly Guid VolumeCharacteristicGuid = Guid.ParseExact(input: "22BFA615-6AFE-4CC5-B3FF-3E140BAEDEB6", format: "D");
        public static readonly Guid VelocityCharacteristicGuid = Guid.ParseExact(input: "22BFA616-6AFE-4CC5-B3FF-3E140BAEDEB6", format: "D");
        public static readonly Guid DensityCharacteristicGuid = Guid.ParseExact(input: "22BFA61A-6AFE-4CC5-B3FF-3E140BAEDEB6", format: "D");
        public static readonly Guid MeasurementDataCharacteristicGuid = Guid.ParseExact(input: "22BFA610-6AFE-4CC5-B3FF-3E140BAEDEB6", format: "D");

        public static readonly Guid SystemIdCharacteristicGuid = Guid.ParseExact(input: "00002A23-0000-1000-8000-00805F9B34FB", format: "D");
        public static readonly Guid SerialNumberCharacteristicGuid = Guid.ParseExact(input: "00002A25-0000-1000-8000-00805F9B34FB", format: "D");
        public static readonly Guid FirmwareVersionCharacteristicGuid = Guid.ParseExact(input: "00002A26-0000-1000-8000-00805F9B34FB", format: "D");
        public static readonly Guid HardwareVersionCharacteristicGuid = Guid.ParseExact(input: "00002A27-0000-1000-8000-00805F9B34FB", format: "D");

        /// <summary>
        /// These limits are static readonly rather than const, so they cannot be used as switch
        /// case labels or attribute arguments.
        /// </summary>
        public static readonly int GasLevelLowLimit = 20;
        public static readonly int NoConfigurationBottleType = 0;

        /// <summary>
        /// The battery limits fall from 75 to 10, and BatteryLevelLowLimit is exactly one below
        /// BatteryLevelOneQuarterLimit.
        /// </summary>
        public static readonly int BatteryLevelFullLimit = 75;
        public static readonly int BatteryLevelThreeQuartersLimit = 50;
        public static readonly int BatteryLevelOneQuarterLimit = 11;
        public static readonly int BatteryLevelLowLimit = 10;
    }
}
