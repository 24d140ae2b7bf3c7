/*
 * Encrypts a known 8-byte sensor reading with RC4 under a key derived from a password and a salt
 * byte, then places it in a 10-byte advertisement. The test checks that ManufacturerSpecificData
 * refuses reads until Decrypt is called with the same password, and then checks each decoded
 * field.
 */
using System;
using MvvmCross.Platform;
using MvvmCross.Platform.IoC;
using Xunit;
using ZendaTra.Core;
using ZendaTra.Core.Services;

namespace ZendaTra.Tests.Core
{
    /// <summary>
    /// A paired sensor's advertisement: 8 bytes RC4-encrypted with the password's key, whose
    /// byte 3 comes from the salt byte of the advertisement.
    /// </summary>
    [Collection("Mvx")]
    public class ManufacturerSpecificDataTests
    {
        [Fact]
        public void AdvertisementEncryptedWithThePasswordIsDecrypted()
        {
            MvxIoCProvider.Initialize();
            Mvx.RegisterType<IRc4EncryptionServiceFactoryService, Rc4EncryptionServiceFactoryService>();
            var password = new byte[] { 0x31, 0x32, 0x33, 0x34, 0x35, 0x36 };
            const byte salt = 0x9C;
            // 55 %, 123 x 100 g, battery 80 %, -5 °C, bottle type 7, 123.4 days left, quality 3.
            var plain = new byte[] { 55, 123, 0, 80, unchecked((byte)-5), 7, 1234 & 0xFF, (1234 >> 8) | 0xC0 };
            var key = PasswordUtils.TransformPasswordForEncryption(password);
            // Key byte 3 is overwritten from the salt, matching what decryption must derive from
            // data[1].
            key[3] = PasswordUtils.XorByte(salt, 0x54);
            var rc4 = new Rc4EncryptionService();
            rc4.Initalize(key);
            // Layout: byte 1 holds the salt and bytes 2 to 9 the ciphertext; byte 0 stays zero.
            var data = new byte[10];
            data[1] = salt;
            Array.Copy(rc4.Encrypt(plain), 0, data, 2, 8);
            var advertisement = new ManufacturerSpecificData(data);

            // Reading a field before Decrypt throws rather than returning ciphertext.
            Assert.Throws<ManufacturerSpecificDataEncryptedException>(() => advertisement.GasLevelInPercent);
            advertisement.Decrypt(Mvx.Resolve<IRc4EncryptionServiceFactoryService>().CreateIRc4EncryptionService(), password);

            Assert.False(advertisement.IsInPairingMode);
            Assert.Equal(new[] { 55, 12300, 80, -5, 7, 3, 0, 1234 },
                new[] { advertisement.GasLevelInPercent, advertisement.GasLevelInGram, advertisement.BatteryLevel, advertisement.Temperature,
                    advertisement.BottleType, advertisement.MeasurementQuality, advertisement.MeasureLimit, advertisement.RemainingLifeInTenthOfADay });
        }
    }
}
