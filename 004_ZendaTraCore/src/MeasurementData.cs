/*
 * Holds one measurement packet as received bytes and exposes its readings only after Decrypt has
 * run. Until then, every reading getter throws MeasurementDataException, so callers must call
 * Decrypt first. Decrypt passes the bytes through the given RC4 service and reads fixed offsets.
 * Byte 0 is the percent level and bytes 1 and 2 give the gram level. Byte 3 is the battery level,
 * byte 4 the temperature, and byte 6 a status byte that sets the quality. IsEncrypted is cleared
 * only as the last step, so a packet too short to index leaves the object still reporting
 * encrypted.
 */
using System;
using System.Linq;
using MvvmCross.Platform.Core;

namespace ZendaTra.Core
{
    public class MeasurementData
    {
        public bool IsEncrypted { get; private set; } = true;

        private byte[] _data;

        private int _gasLevelInPercent;
        private int _gasLevelInGram;
        private int _batteryLevel;
        private int _temperature;
        private MeasurementQuality _measurementQuality;

        public MeasurementData(byte[] data)
        {
            _data = data;
        }

        public int GasLevelInPercent
        {
            get
            {
                if (IsEncrypted)
                {
                    throw new MeasurementDataException();
                }

                return _gasLevelInPercent;
            }
        }

        public int GasLevelInGram
        {
            get
            {
                if (IsEncrypted)
                {
                    throw new MeasurementDataException();
                }

                return _gasLevelInGram;
            }
        }

        public int BatteryLevel
        {
            get
            {
                if (IsEncrypted)
                {
                    throw new MeasurementDataException();
                }

                return _batteryLevel;
            }
        }

        public int Temperature
        {
            get
            {
                if (IsEncrypted)
                {
                    throw new MeasurementDataException();
                }

                return _temperature;
            }
        }

        public MeasurementQuality MeasurementQuality
        {
            get
            {
                if (IsEncrypted)
                {
                    throw new MeasurementDataException();
                }

                return _measurementQuality;
            }
        }

        public void Decrypt(IRc4EncryptionService rc4EncryptionService)
        {
            var decryptedData = rc4EncryptionService.Decrypt(_data);

            // The byte is widened to an int, so the percent ranges from 0 to 255; nothing here
            // clamps it to 0–100.
            _gasLevelInPercent = Convert.ToUInt16(decryptedData[0]);

            // Bytes 1 and 2 are read as little-endian. On a big-endian host they are reversed so
            // that BitConverter yields the same value, for example 0x10,0x00 gives 16.
            var level2Bytes = decryptedData.Skip(1).Take(2).ToArray();
            if (!BitConverter.IsLittleEndian)
            {
                Array.Reverse(level2Bytes);
            }
                        
            var level2ValueInNulls = BitConverter.ToUInt16(level2Bytes, 0);
            // The stored count is in units of 100 grams, so 16 becomes 1600. The maximum, 65535 ×
            // 100 = 6,553,500, still fits in an int.
            var gasLevelInGramTemp = level2ValueInNulls * 100;
            
            _gasLevelInGram = gasLevelInGramTemp;

            _batteryLevel = Convert.ToUInt16(decryptedData[3]);
            // The byte is cast to sbyte so values above 127 read as negative temperatures, for
            // example 0xFB gives -5 rather than 251.
            _temperature = (sbyte)decryptedData[4];

            var statusByte = decryptedData[6];
            var measurementQuality = MeasurementQuality.Undefined;
            // Both top bits must be set: 0xC0 gives Good, while 0x80 or 0x40 stays Undefined.
            if (statusByte.IsBitSet(6) && statusByte.IsBitSet(7))
            {
                measurementQuality = MeasurementQuality.Good;
            }

            _measurementQuality = measurementQuality;

            IsEncrypted = false;
        }
    }
}
