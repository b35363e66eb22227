/*
 * Compresses byte arrays with SharpZipLib's Deflate output stream and inflates them back into a
 * string. Both public DeCompress overloads end in the private stream overload: a char array is
 * first narrowed to bytes, then the bytes are copied into a MemoryStream, rewound, and read in
 * 4096-byte chunks. Each inflated byte becomes one char with the same code, U+0000 to U+00FF, so
 * multi-byte UTF-8 text is not decoded.
 */
using ICSharpCode.SharpZipLib.Zip.Compression;
using ICSharpCode.SharpZipLib.Zip.Compression.Streams;
using System;
using System.IO;
using System.Text;

namespace Melmevo.Compression
{
    public class Firmware
    {
        public static byte[] Compress(byte[] uncompressedData)
        {
            byte[] data = new byte[0];
            using (MemoryStream stream = new MemoryStream())
            {
                // Compresses the bytes.               
                using (DeflaterOutputStream compressor = new DeflaterOutputStream(stream))
                {
                    compressor.Write(uncompressedData, 0, uncompressedData.Length);
                }

                // The compressor's using block has to end before this read, since disposing it
                // writes the final compressed block; reading inside the block would return
                // truncated output.
                byte[] buffer = stream.ToArray();
                data = new byte[buffer.Length];
                Array.Copy(buffer, data, buffer.Length);
            }
            return data;
        }

        public static String DeCompress(byte[] compressedData)
        {
            String uncompressedData;

            using (MemoryStream stream = new MemoryStream())
            {
                stream.Write(compressedData, 0, compressedData.Length);
                stream.Position = 0;

                uncompressedData = DeCompress(stream);
            }

            return uncompressedData;
        }

        public static String DeCompress(char[] compressedData)
        {
            byte[] byteArray = new byte[compressedData.Length];
            int counter = 0;
            foreach (var item in compressedData)
            {
                byteArray[counter++] = (byte)item;
            }

            return DeCompress(byteArray);
        }

        private static string DeCompress(MemoryStream stream)
        {
            StringBuilder sb = new StringBuilder();
            stream.Seek(0, SeekOrigin.Begin);
            using (InflaterInputStream decompressor = new InflaterInputStream(stream))
            {
                byte[] writeData = new byte[4096];
                while (true)
                {
                    // Read returns 0 once the inflater reaches the end of the data, which triggers
                    // the loop's only break.
                    int size = decompressor.Read(writeData, 0, writeData.Length);

                    if (size > 0)
                    {
                        for (int i = 0; i < size; i++)
                        {
                            sb.Append((char)writeData[i]);
                        }
                    }
                    else
                    {
                        break;
                    }
                }

                return sb.ToString();
            }
        }
    }
}
