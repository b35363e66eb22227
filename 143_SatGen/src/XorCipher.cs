using System.Security.Cryptography;
using System.IO;
using System;

/// <summary>
/// XOR based symmetric algorithm that acts as its own encryption and decryption transform.
/// </summary>
internal sealed class XorCipher : SymmetricAlgorithm, ICryptoTransform, IDisposable
{
    private RandomNumberGenerator rnd;

    #region Constructors

    /// <summary>
    /// Constructor which initialises the size and length of keys and blocks.
    /// </summary>
    public XorCipher()
    {
        rnd = RandomNumberGenerator.Create();
        this.LegalKeySizesValue = new KeySizes[1];
        this.LegalKeySizesValue[0] = new KeySizes(128, 128, 0);
        this.KeySize = 128;
        this.LegalBlockSizesValue = new KeySizes[1];
        this.LegalBlockSizesValue[0] = new KeySizes(128, 128, 0);
        this.BlockSize = 128;
    }


    #endregion Constructors

    #region Methods

    /// <summary>
    /// Returns this object as the ICryptoTransform to be used for the decryption process.
    /// </summary>
    /// <param name="key">Key to be used in the decryption process</param>
    /// <param name="iv">Initialisation vector to be used in the decryption process</param>
    /// <returns>The ICryptoTransform object</returns>
    public override ICryptoTransform CreateDecryptor(byte[] key, byte[] iv)
    {
        key.CopyTo(base.Key, 0);
        iv.CopyTo(this.IV, 0);
        return this;
    }

    /// <summary>
    /// Returns this object as the ICryptoTransform to be used for the encryption process.
    /// </summary>
    /// <param name="key">Key to be used in the encryption process</param>
    /// <param name="iv">Initialisation vector to be used in the encryption process</param>
    /// <returns>The ICryptoTransform object</returns>
    public override ICryptoTransform CreateEncryptor(byte[] key, byte[] iv)
    {
        key.CopyTo(base.Key, 0);
        iv.CopyTo(this.IV, 0);
        return this;
    }

    /// <summary>
    /// Generates a random initialisation vector.
    /// </summary>
    public override void GenerateIV()
    {
        byte[] iv = new byte[16];
        this.rnd.GetBytes(iv);
        IV = iv;
    }

    /// <summary>
    /// Generates a random key.
    /// </summary>
    public override void GenerateKey()
    {
        byte[] key = new byte[16];
        this.rnd.GetBytes(key);

        Key = key;
    }

    #region ICryptoTransform implementation

    /// <summary>
    /// XORS the specified input data buffer with the stored key, and outputs this to the result buffer
    /// </summary>
    /// <param name="inputBuffer">Specified input data buffer</param>
    /// <param name="inputOffset">The location of the first input byte in the input buffer</param>
    /// <param name="inputCount">The number of bytes in the input buffer</param>
    /// <param name="outputBuffer">Result data buffer</param>
    /// <param name="outputOffset">Offset in result buffer to begin writing data</param>
    /// <returns>The number of bytes in the input buffer</returns>
    public int TransformBlock(byte[] inputBuffer, int inputOffset, int inputCount, byte[] outputBuffer, int outputOffset)
    {
        int keyLen = Key.Length;


        for (int i = 0; i < inputCount; ++i)
        {
            int vectorIndex = IV[i % IV.Length];
            outputBuffer[i + outputOffset] = (byte)(inputBuffer[i + inputOffset] ^ Key[vectorIndex % keyLen]);
        }

        return inputCount;
    }

    /// <summary>
    /// XORS the specified input buffer with the stored key, and outputs this to the result buffer
    /// </summary>
    /// <param name="inputBuffer">Specified input data buffer</param>
    /// <param name="inputOffset">The location of the first input byte in the input buffer</param>
    /// <param name="inputCount">The number of bytes in the input buffer</param>
    /// <returns>The encrypted input buffer</returns>
    public byte[] TransformFinalBlock(byte[] inputBuffer, int inputOffset, int inputCount)
    {
        byte[] outputBuffer = new byte[inputCount];

        this.TransformBlock(inputBuffer, inputOffset, inputCount, outputBuffer, 0);

        return outputBuffer;
    }

    /// <summary>
    /// Gets a Boolean value indicating whether the current transform can be reused.
    /// </summary>
    public bool CanReuseTransform
    {
        get
        {
            return true;
        }
    }

    /// <summary>
    /// Gets a value indicating whether multiple blocks can be transformed.
    /// </summary>
    public bool CanTransformMultipleBlocks
    {
        get
        {
            return true;
        }
    }

    /// <summary>
    /// Gets the input block size.
    /// </summary>
    public int InputBlockSize
    {
        get
        {
            return 16;
        }
    }

    /// <summary>
    /// Gets the output block size.
    /// </summary>
    public int OutputBlockSize
    {
        get
        {
            return 16;
        }
    }

    #endregion
    #endregion Methods
}
