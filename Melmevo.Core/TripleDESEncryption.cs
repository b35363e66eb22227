using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;

namespace Melmevo.Core
{
    /// <summary>
    /// Triple DES encryption of settings and data files. The callers make it and use it at once, so
    /// it holds its key itself: <see cref="DefaultKey"/>, a value chosen here (the device key is not
    /// part of this source).
    /// </summary>
    public class TripleDESEncryption
    {
        /// <summary>The key every instance starts with: the bytes 0x01 to 0x18 (chosen).</summary>
        private static readonly byte[] DefaultKey = Enumerable.Range(1, 24).Select(b => (byte)b).ToArray();

        /// <summary>The 16 or 24 byte key.</summary>
        public byte[] Key { get; set; } = DefaultKey;

        /// <summary>The 8 byte initialisation vector (all zero when not set).</summary>
        public byte[] IV { get; set; } = new byte[8];

        /// <summary>
        /// Decrypts the whole of a file into the given stream.
        /// </summary>
        public void Decrypt(string inFile, Stream output)
        {
            using (TripleDES tdes = Create())
            using (FileStream input = File.OpenRead(inFile))
            using (CryptoStream crypto = new CryptoStream(input, tdes.CreateDecryptor(), CryptoStreamMode.Read))
            {
                crypto.CopyTo(output);
            }
        }

        /// <summary>
        /// Decrypts the rest of a stream with the given initialisation vector and returns the bytes.
        /// </summary>
        public byte[] Decrypt(Stream input, byte[] iv)
        {
            IV = iv;
            using (TripleDES tdes = Create())
            using (CryptoStream crypto = new CryptoStream(input, tdes.CreateDecryptor(), CryptoStreamMode.Read))
            using (MemoryStream output = new MemoryStream())
            {
                crypto.CopyTo(output);
                return output.ToArray();
            }
        }

        /// <summary>
        /// Decrypts data that a unit sent, with the IV in force.
        /// </summary>
        public byte[] Decrypt(byte[] data) => Decrypt(new MemoryStream(data), IV);

        public List<byte> Decrypt(List<byte> data) => Decrypt(data.ToArray()).ToList();

        /// <summary>
        /// Encrypts the rest of a stream into a file, replacing it.
        /// </summary>
        public void Encrypt(Stream input, string outFile)
        {
            using (TripleDES tdes = Create())
            using (FileStream output = File.Create(outFile))
            using (CryptoStream crypto = new CryptoStream(output, tdes.CreateEncryptor(), CryptoStreamMode.Write))
            {
                input.CopyTo(crypto);
            }
        }

        private TripleDES Create()
        {
            if (Key == null)
            {
                throw new CryptographicException("No Triple DES key has been set.");
            }
            TripleDES tdes = TripleDES.Create();
            tdes.Key = Key;
            tdes.IV = IV;
            return tdes;
        }
    }
}
