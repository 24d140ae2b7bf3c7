/*
 * Holds one bottle's numeric settings and four characteristic curves as raw byte arrays, all
 * filled once through the constructor.
 */
namespace ZendaTra.Core
{
    public class BottleDefinition
    {

        /// <summary>
        /// Stores the given arrays by reference, so later changes a caller makes to them show
        /// through these properties; nothing is checked for null or length.
        /// </summary>
        public BottleDefinition(int bottleType, int bottleWeightInGram, int dbVersion, int gasType, int gasLevelInPercent,
            byte[] heightCharacteristicCurve, byte[] volumeCharacteristicCurve, byte[] velocityCharacteristicCurve, byte[] densityCharacteristicCurve)
        {
            BottleType = bottleType;
            BottleWeightInGram = bottleWeightInGram;
            DbVersion = dbVersion;
            GasType = gasType;
            GasLevelInPercent = gasLevelInPercent;
            HeightCharacteristicCurve = heightCharacteristicCurve;
            VolumeCharacteristicCurve = volumeCharacteristicCurve;
            VelocityCharacteristicCurve = velocityCharacteristicCurve;
            DensityCharacteristicCurve = densityCharacteristicCurve;
        }
        /// <summary>
        /// Bottle type and the four curves can only be set in the constructor, while weight,
        /// database version, gas type and gas level stay writable afterwards.
        /// </summary>
        public int BottleType { get; private set; }
        public int BottleWeightInGram { get; set; }
        public int DbVersion { get; set; }
        public int GasType { get; set; }
        public int GasLevelInPercent { get; set; }
        public byte[] HeightCharacteristicCurve { get; private set; }
        public byte[] VolumeCharacteristicCurve { get; private set; }
        public byte[] VelocityCharacteristicCurve { get; private set; }
        public byte[] DensityCharacteristicCurve { get; private set; }
    }
}
