using System.Linq;

namespace ZendaTra.Core
{
    /// <summary>
    /// Turns the password read from a sensor into its RC4 key. Each key byte is the password byte
    /// XOR 0x54; the advertisement key puts the salt byte (XOR 0x54) in place of byte 3.
    /// </summary>
    public static class PasswordUtils
    {
        private const byte KeyMask = 0x54;

        /// <summary>
        /// Byte 3 is replaced by the advertisement key, so a password needs at least four bytes.
        /// </summary>
        private const int MinPasswordLength = 4;

        /// <summary>
        /// Returns a new array; the password is left unchanged.
        /// </summary>
        public static byte[] TransformPasswordForEncryption(byte[] password)
        {
            return password.Select(b => XorByte(b, KeyMask)).ToArray();
        }

        public static byte XorByte(byte value, byte mask)
        {
            return (byte)(value ^ mask);
        }

        /// <summary>
        /// Rejects a missing or too short password and an all-zero one (a sensor without a set
        /// password) with a TlcValueException.
        /// </summary>
        public static void ValidatePassword(byte[] password)
        {
            if (password == null || password.Length < MinPasswordLength)
            {
                throw new TlcValueException("Invalid password length");
            }
            if (password.All(b => b == 0))
            {
                throw new TlcValueException("Password not set");
            }
        }
    }
}
