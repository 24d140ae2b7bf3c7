/*
 * Parses a 10-byte manufacturer advertisement payload. Byte 0 gives the pairing mode directly,
 * while bytes 2 to 9 are encrypted. Decrypt builds an RC4 key from the password and byte 1,
 * decrypts those 8 bytes and unpacks the measurement values into fields. Until Decrypt has run,
 * every measurement getter throws, so callers must decrypt first.
 */
using System;
using System.Collections;
using System.Linq;

namespace ZendaTra.Core
{
    public class ManufacturerSpecificData
    {
        public ManufacturerSpecificData(byte[] data)
        {
            _data = data;
        }

        /// <summary>
        /// Starts true and is cleared only at the very end of Decrypt, so a Decrypt that throws
        /// leaves the object marked as encrypted.
        /// </summary>
        public bool IsEncrypted { get; private set; } = true;

        /// <summary>
        /// Reads raw byte 0, so it works without Decrypt. Any value other than 1 means the device
        /// is not in pairing mode.
        /// </summary>
        public bool IsInPairingMode => Convert.ToUInt16(_data[0]) == 1;

        public int GasLevelInPercent
        {
            get
            {
                if (IsEncrypted)
                {
                    throw new ManufacturerSpecificDataEncryptedException();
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
                    throw new ManufacturerSpecificDataEncryptedException();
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
                    throw new ManufacturerSpecificDataEncryptedException();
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
                    throw new ManufacturerSpecificDataEncryptedException();
                }
                return _temperature;
            }
        }

        public int BottleType
        {
            get
            {
                if (IsEncrypted)
                {
                    throw new ManufacturerSpecificDataEncryptedException();
                }
                return _bottleType;
            }
        }

        public int MeasurementQuality
        {
            get
            {
                if (IsEncrypted)
                {
                    throw new ManufacturerSpecificDataEncryptedException();
                }
                return _measurementQuality;
            }
        }

        /// <summary>
        /// Unlike the getters above, this getter and RemainingLifeInTenthOfADay throw
        /// MeasurementDataException.
        /// </summary>
        public int MeasureLimit
        {
            get
            {
                if (IsEncrypted)
                {
                    throw new MeasurementDataException();
                }
                return _measureLimit;
            }
        }

        public int RemainingLifeInTenthOfADay
        {
            get
            {
                if (IsEncrypted)
                {
                    throw new MeasurementDataException();
                }
                return _remainingLifeInTenthOfADay;
            }
        }

        /// <summary>
        /// Initalize must run with the key before Decrypt is called. The payload needs at least 10
        /// bytes, because bytes 2 to 9 are copied and byte 1 feeds the key.
        /// </summary>
        public void Decrypt(IRc4EncryptionService rc4EncryptionService, byte[] password)
        {
            byte[] passwordForEncryption = TransformPasswordForDecryption(password);
            rc4EncryptionService.Initalize(passwordForEncryption);
            byte[] rawdata = new byte[8];
            Array.Copy(_data, 2, rawdata, 0, 8);
            byte[] decryptedData = rc4EncryptionService.Decrypt(rawdata);

            _gasLevelInPercent = Convert.ToUInt16(decryptedData[0]);

            //extract value for measurement data (bytes 1 and 2)
            var subArray = decryptedData.Skip(1).Take(2).ToArray();
            if (!BitConverter.IsLittleEndian)
            {
                Array.Reverse(subArray);
            }
            // Bytes 1 and 2 are read little-endian and scaled by 100. For example, 0x2C, 0x01
            // gives 300, which becomes 30000 grams.
            var gasCapasityInGrams = ((int)BitConverter.ToUInt16(subArray, 0));
            _gasLevelInGram = gasCapasityInGrams * 100;

            _batteryLevel = Convert.ToUInt16(decryptedData[3]);
            // The sbyte cast makes the value signed, so 0xF6 gives -10 rather than 246.
            _temperature = (sbyte)decryptedData[4];
            _bottleType = Convert.ToUInt16(decryptedData[5]);

            byte byte7 = decryptedData[7];
            // Two flags of byte 7 become bits 0 and 1 of a value from 0 to 3, with the flag at
            // index 6 as the low bit.
            BitArray ba = new BitArray(2);
            ba.Set(0, byte7.IsBitSet(6));
            ba.Set(1, byte7.IsBitSet(7));
            _measurementQuality = CalculateIntegerValueOfBitArray(ba);

            _measureLimit = decryptedData[0].IsBitSet(7) ? 1 : 0;

            //extract value for BrirorenReducer lifecounter (bytes 6 and 7)
            subArray = decryptedData.Skip(6).Take(2).ToArray();
            if (!BitConverter.IsLittleEndian)
            {
                Array.Reverse(subArray);
            }
            // Indexes 14 and 15 are bits 6 and 7 of subArray[1], which are the quality flags read
            // above. For example, bytes 0x10, 0xC1 become 0x10, 0x01, giving 272 tenths of a day
            // (27.2 days). The largest possible value is 16383.
            subArray = SetBit(subArray, 14, false); //clear 14th and 15th bit, because not valid values
            subArray = SetBit(subArray, 15, false);
            _remainingLifeInTenthOfADay = ((int)(BitConverter.ToUInt16(subArray, 0)));

            IsEncrypted = false;
        }

        private byte[] TransformPasswordForDecryption(byte[] password)
        {
            // Byte 3 of the transformed key is overwritten with XorByte of payload byte 1 and the
            // constant 84, so the key depends on each payload. The transformed key must have at
            // least 4 bytes.
            byte[] passwordForEncryption = PasswordUtils.TransformPasswordForEncryption(password);
            byte specificByte = 84;
            passwordForEncryption[3] = PasswordUtils.XorByte(_data[1], specificByte);
            return passwordForEncryption;
        }

        private int CalculateIntegerValueOfBitArray(BitArray bitArray)
        {
            if (bitArray.Length > 32)
            {
                throw new ArgumentException("Argument length shall be at most 32 bits.");
            }

            int[] array = new int[1];
            // CopyTo packs bit 0 into the least significant bit of the int, so flags true, false
            // give 1.
            bitArray.CopyTo(array, 0);
            return array[0];
        }

        /// <summary>
        /// Sets the bit at specified index to specified value
        /// </summary>
        private byte[] SetBit(byte[] input, int index, bool value)
        {
            // Changes input in place and returns the same array. For example, index 14 gives byte
            // 1, bit 6 and mask 0x40.
            int byteIndex = index / 8;
            int bitIndex = index % 8;
            byte bitMask = (byte)(1 << bitIndex);
            input[byteIndex] = (byte)(value ? input[byteIndex] | bitMask : input[byteIndex] & ~bitMask);
            return input;
        }

        #region Fields
        private byte[] _data;
        private int _gasLevelInPercent;
        private int _gasLevelInGram;
        private int _batteryLevel;
        private int _temperature;
        private int _bottleType;
        private int _measurementQuality;
        private int _measureLimit;
        private int _remainingLifeInTenthOfADay;
        #endregion
    }
}
