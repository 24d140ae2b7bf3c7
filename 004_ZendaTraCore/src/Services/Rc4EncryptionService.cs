using QuasaDex.Core.Core;

namespace ZendaTra.Core.Services
{
    /// <summary>
    /// Keeps the keystream state (_box, _a, _j) between calls, so Initalize must run before the
    /// first Encrypt or Decrypt.
    /// </summary>
    public class Rc4EncryptionService : IRc4EncryptionService
    {
        private int[] _box;
        private int _a;
        private int _j;

        public Rc4EncryptionService()
        {
        }

        /// <summary>
        /// Initalizes the RC4 algorithm with the password which is used to encrypt the user communication.
        /// </summary>
        /// <param name="password">The password used for alagorithm.</param>
        public void Initalize(byte[] password)
        {
            // Password must be non-empty, or i % password.Length throws DivideByZeroException.
            // Only the first 256 bytes count, and shorter passwords repeat: a 3-byte key gives
            // p0,p1,p2,p0,…
            int i;
            int j = 0;
            int[] k = new int[256];
            this._box = new int[256];

            for (i = 0; i < 256; i++)
            {
                k[i] = password[i % password.Length];
                this._box[i] = i;
            }

            for (i = 0; i < 256; i++)
            {
                j = (j + this._box[i] + k[i]) % 256;
                int t = this._box[i];
                this._box[i] = this._box[j];
                this._box[j] = t;
            }

            // Resets the stream position so that re-initializing with the same password restarts
            // the same keystream.
            this._a = 0;
            this._j = 0;
        }

        /// <summary>
        /// Decrypts the specified input.
        /// </summary>
        /// <param name="input">The input to decrypt.</param>
        /// <returns>Translated input.</returns>
        public byte[] Decrypt(byte[] input)
        {
            // XOR with the keystream is its own inverse. It shares the stream position with
            // Encrypt, so both sides must process the same bytes in the same order.
            return this.Encrypt(input);
        }

        /// <summary>
        /// Encrypts the specified input.
        /// </summary>
        /// <param name="input">The input to encrypt.</param>
        /// <returns>Translated input.</returns>
        public byte[] Encrypt(byte[] input)
        {
            int i;
            int k;
            int t;
            var result = new byte[input.Length];

            for (i = 0; i < input.Length; i++)
            {
                this._a++;
                this._a %= 256;
                this._j += this._box[this._a];
                this._j %= 256;

                t = this._box[this._a];
                this._box[this._a] = this._box[this._j];
                this._box[this._j] = t;

                // Every _box entry is in 0..255, so k always fits in a byte.
                k = this._box[(this._box[this._a] + this._box[this._j]) % 256];
                result[i] = (byte)(input[i] ^ k);
            }

            return result;
        }
    }
}
