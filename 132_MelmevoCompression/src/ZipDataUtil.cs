using System;
using System.IO;
using System.Text;
using zlib;

namespace Melmevo.Compression
{
    /// <summary>
    /// Utility for compression of data
    /// </summary>
    public static class ZipDataUtil
    {
        #region Public functions
        /// <summary>
        /// Uncompress data
        /// </summary>
        /// <param name="CompressedData">Array holding compressed data</param>
        /// <returns>string of data</returns>
        public static string UnCompressData(byte[] CompressedData)
        {
            // The array is copied into a fresh stream, so the caller's array is never modified; a
            // null array throws here.
            MemoryStream inStream = new MemoryStream();
            inStream.Write(CompressedData, 0, CompressedData.Length);
            // Writing left the position at the end, and reading from there would return nothing.
            inStream.Position = 0; // seek back to start

            return Decompress(inStream);
        }

        /// <summary>
        /// Uncompress data into a string
        /// </summary>
        /// <param name="CompressedData">Array holding compressed data</param>
        /// <returns>String of data</returns>
        public static string UnCompressData(char[] CompressedData)
        {
            // Each char is narrowed to its low byte, so chars above 255 lose their high bits; this
            // only round-trips text where every char is 0-255.
            byte[] tmp = new byte[CompressedData.Length];
            int i = 0;
            foreach (char c in CompressedData)
            {
                tmp[i++] = (byte)c;
            }


            return UnCompressData(tmp);
        }

        /// <summary>
        /// Decompress memory stream to a string
        /// </summary>
        /// <param name="inStream"></param>
        /// <returns>String</returns>
        private static string Decompress(MemoryStream inStream)
        {
            string strReturn = string.Empty;
            using (MemoryStream outStream = new MemoryStream())
            {


                // Decompression works by writing compressed bytes through a ZOutputStream that was
                // created without a level, which inflates them into outStream.
                using (zlib.ZOutputStream outZStream = new zlib.ZOutputStream(outStream))
                {
                    CopyStream(inStream, outZStream);

                    // The result is read inside the using block, before disposal writes any
                    // further output.
                    StringBuilder buildString = new StringBuilder((int)outStream.Length);

                    byte[] arrayOut = outStream.ToArray();

                    foreach (byte b in arrayOut)
                    {
                        // Each byte maps to the char with the same code (0-255), matching the
                        // char[] overload, so bytes map back to chars one to one.
                        buildString.Append((char)b);
                    }

                    strReturn = buildString.ToString();
                }
            }

            return strReturn;
        }

        /// <summary>
        /// Copy stream of a file to output
        /// </summary>
        /// <param name="input">File to copy</param>
        /// <param name="output">Output file</param>
        private static void CopyStream(System.IO.Stream input, System.IO.Stream output)
        {
            // Copies in 2000-byte chunks; a zero-length input writes nothing but still flushes.
            byte[] buffer = new byte[2000];
            int len;
            while ((len = input.Read(buffer, 0, 2000)) > 0)
            {
                for (int i = 0; i < len; i++)
                {
                    output.WriteByte(buffer[i]);
                }
            }
            output.Flush();
        }

        /// <summary>
        /// Copy stream of a file to output
        /// </summary>
        /// <param name="input">File to copy</param>
        /// <param name="output">Output file</param>
        private static void CopyStream(byte[] input, System.IO.Stream output)
        {
            output.Write(input, 0, input.Length);
            output.Flush();
        }

        /// <summary>
        /// Compress unCopressed data
        /// </summary>
        /// <param name="UnCompressedData">Array of uncompressed data</param>
        /// <returns>Byte array compressed data</returns>
        public static byte[] CompressData(byte[] UnCompressedData)
        {
            byte[] compressedByte = new byte[] { };

            using (MemoryStream outStream = new MemoryStream())
            {
                // Level 9 is zlib's highest compression level, so the ZOutputStream deflates what
                // is written to it.
                using (zlib.ZOutputStream outZStream = new zlib.ZOutputStream(outStream, 9))
                {
                    outZStream.Position = 0; // seek back to start
                    //Flush Mode settings to ensure all data is read.
                    outZStream.FlushMode = zlibConst.Z_FULL_FLUSH;

                    try
                    {
                        CopyStream(UnCompressedData, outZStream);
                        outZStream.finish();
                        // Finishing writes the final block and checksum into outStream, so it
                        // can be read back before the zlib stream is disposed.
                        outStream.Position = 0; // seek back to start
                        compressedByte = new byte[outStream.Length];
                        outStream.Read(compressedByte, 0, (int)outStream.Length);
                    }
                    catch
                    {

                    }
                }
            }
            // Any failure during compression is swallowed and an empty array is returned, so
            // callers must treat zero length as failure.
            return compressedByte;
        }
        #endregion
    }
}
