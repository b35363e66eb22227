/*
 * Converts strings to Base64 AES ciphertext and back, with a key fixed in the class and the IV
 * built the same way on both sides. Only output of Encrypt will decrypt.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

internal static class StringEncryption
{
    private static readonly string key = "FKK6aQxJY0428ghw";

    internal static string Encrypt(string text)
    {
        byte[] iv = new byte[16];
        byte[] content;

        using (var aesAlg = Aes.Create())
        {
            // The key string's UTF-8 bytes are the AES key, so their count must be 16, 24 or 32.
            aesAlg.Key = Encoding.UTF8.GetBytes(key);
            aesAlg.IV = iv;

            // Aes.Create defaults to CBC mode with PKCS7 padding, and Decrypt relies on the same
            // defaults.
            var encryptor = aesAlg.CreateEncryptor(aesAlg.Key, aesAlg.IV);

            using MemoryStream memoryStream = new MemoryStream();
            using CryptoStream cryptoStream = new CryptoStream(memoryStream, encryptor, CryptoStreamMode.Write);

            // Disposing the writer flushes the UTF-8 text and the final padded block into the
            // memory stream, so ToArray must run after this.
            using (StreamWriter streamWriter = new StreamWriter(cryptoStream))
                streamWriter.Write(text);

            content = memoryStream.ToArray();
        }

        return Convert.ToBase64String(content);
    }

    internal static string Decrypt(string text)
    {
        byte[] iv;
        byte[] content;

        // Null input, bad Base64 or a padding error all end in the catch and return null instead
        // of throwing.
        try
        {
            iv = new byte[16];
            content = Convert.FromBase64String(text);

            using Aes aesAlg = Aes.Create();
            aesAlg.Key = Encoding.UTF8.GetBytes(key);
            aesAlg.IV = iv;

            ICryptoTransform decryptor = aesAlg.CreateDecryptor(aesAlg.Key, aesAlg.IV);
            using MemoryStream memoryStream = new MemoryStream(content);
            using CryptoStream cryptoStream = new CryptoStream(memoryStream, decryptor, CryptoStreamMode.Read);
            using StreamReader streamReader = new StreamReader(cryptoStream);

            return streamReader.ReadToEnd();
        }
        catch
        {
            return null;
        }
    }
}
