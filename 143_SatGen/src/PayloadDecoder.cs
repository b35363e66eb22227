using System.Security.Cryptography;
using System.IO;
using System;

internal class PayloadDecoder
{
    #region ReadFile Function

    /// <summary>
    /// This function returns a stream with the decrypted/decompressed data of the input file.
    /// </summary>
    /// <param name="fStream">Filestream of input</param>
    /// <returns>Memory stream containing the decrypted/decompressed data</returns>
    public static Stream DecodePayload(Stream fStream)
    {
        BinaryReader br = new BinaryReader(fStream);

        UInt16 len = br.ReadUInt16();
        byte[] encryptedBytes = new byte[len];
        br.Read(encryptedBytes, 0, encryptedBytes.Length);

        int xorLen = br.ReadByte();
        byte[] xorVector = new byte[xorLen];
        br.Read(xorVector, 0, xorVector.Length);

        for (int i = 0; i < len; i++)
        {
            encryptedBytes[i] ^= xorVector[i % xorLen];
        }

        byte type = 0;

        SymmetricAlgorithm sa = null;
        using (BinaryReader headerReader = new BinaryReader(new MemoryStream(encryptedBytes, false)))
        {
            headerReader.ReadString();
            type = headerReader.ReadByte(); //is it compressed, encrypted, both or neither 

            int encryption_code = headerReader.ReadByte();  //indeticates which cryptographic method is used to encrypt the file
            byte key_slice = headerReader.ReadByte();                       //selects whether the key is read from the file or sliced from the assembly public key
            int key_len = headerReader.ReadByte();                          //number of bytes of the key to use
            byte[] key = new byte[key_len];

            headerReader.Read(key, 0, key_len);

            if (key_slice < 64)
            {
                //read the key, not a slice
                headerReader.Read(key, 0, key_len);
            }
            else
            {
                //read the key slice from the assembly public key
                byte[] public_key = System.Reflection.Assembly.GetExecutingAssembly().GetName().GetPublicKey();
                if (public_key == null)
                    throw new InvalidOperationException();

                Buffer.BlockCopy(public_key, key_slice + 12, key, 0, key_len);
            }

            sa = CreateAlgorithm((byte)encryption_code);

            sa.IV = xorVector;	                //use the same vector as the xor vector
            sa.Key = key;
        }

        MemoryStream compressedStream = new MemoryStream();
        Stream fileData;

        //if it is encrypted
        if ((type & 2) != 0)
        {
            using (CryptoStream cStream = new CryptoStream(br.BaseStream, sa.CreateDecryptor(), CryptoStreamMode.Read))
                CopyAll(cStream, compressedStream);     //convert cryptostream to a normal stream

            //if it is also compressed
            if ((type & 1) != 0)
            {
                compressedStream.Position = 0;

                //decompress the decrypted stream
                MemoryStream uncompressed = new MemoryStream();
                StreamCopy.Decompress(compressedStream, uncompressed);

                compressedStream = uncompressed;
            }
        }
        else                                        //not encrypted
        {
            //just LZC
            if (type == 1)
            {
                StreamCopy.Decompress(br.BaseStream, compressedStream);
            }
            else
            {
                CopyAll(br.BaseStream, compressedStream);
            }
        }

        fileData = compressedStream;

        fileData.Position = 0;
        return fileData;
    }

    #endregion ReadFile Function

    #region Encryption Functions

    /// <summary>
    /// This function returns an object derived from SymmetricAlgorithm based on the Encryption code specified.
    /// </summary>
    /// <param name="encryptionCode">Encryption code (1-5 standard algorithms, 6 for the XOR cipher)</param>
    /// <returns>SymmetricAlgorithm object.</returns>
    public static SymmetricAlgorithm CreateAlgorithm(byte encryptionCode)
    {
        switch (encryptionCode)
        {
            case 1:
                return DES.Create();
            case 2:
                return Aes.Create();
            case 3:
                return TripleDES.Create();
            case 4:
                return Rijndael.Create();
            case 5:
                return RC2.Create();
            case 6:
                return new XorCipher();
            default:
                throw (new NotSupportedException(String.Format("Not supported encryption code {0}", encryptionCode)));
        }
    }

    /// <summary>
    /// Copies one stream to another
    /// </summary>
    /// <param name="source">Input stream</param>
    /// <param name="destination">Destination stream</param>
    public static void CopyAll(Stream source, Stream destination)
    {
        byte[] buf = new byte[4096];
        for (;;)
        {
            int count = source.Read(buf, 0, buf.Length);

            if (count > 0)
            {
                destination.Write(buf, 0, count);
            }
            else
            {
                break;
            }
        }
    }

    #endregion
}
