using ComponentAce.Compression.Libs.zlib;
using System.IO;
using System.Text;

namespace Melmevo.Compression
{
    public enum CompressionOperation
    {
        Create,
        Extract
    };

    public enum CompressionStatus
    {
        Ok,
        Error,
        Aborted
    };

    public static class ZLib
    {
        /// <summary>
        /// Each output byte becomes one char with the same value, so bytes above 127 map to Latin-1
        /// code points, not UTF-8 text.
        /// </summary>
        private static string DeCompress(MemoryStream stream)
        {
            string output = string.Empty;
            using (MemoryStream decompressedStream = new MemoryStream())
            {
                // ZOutputStream without a level inflates whatever is written to it into
                // decompressedStream.
                using (ZOutputStream decompressionStream = new ZOutputStream(decompressedStream))
                {
                    // Copy the compressed stream into the decompression stream to be decompressed
                    CopyStream(stream, decompressionStream);

                    // Create something to copy the given stream into
                    StringBuilder strBuilder = new StringBuilder((int)decompressedStream.Length);

                    // Need to turn the buffer into a string value, let's iterate over every byte within the buffer and add to the string builder.
                    foreach (byte b in decompressedStream.ToArray())
                    {
                        strBuilder.Append((char)b);
                    }

                    // Put the results into the string output
                    output = strBuilder.ToString();
                }
            }
            return output;
        }

        private static void CopyStream(Stream source, Stream destination)
        {
	        // Bytes are written one at a time, so the buffer size only sets how much of the source
	        // is read per call.
	        int bufSize = 2000;
            byte[] buf = new byte[bufSize];
            int bytesRead = 0;
            while ((bytesRead = source.Read(buf, 0, bufSize)) > 0)
            {
                for (int i = 0; i < bytesRead; i++)
                {
                    destination.WriteByte(buf[i]);
                }
            }
            // We have a flush to make sure the buffers are written out
            destination.Flush();
        }

        private static void CopyStream(byte[] source, Stream destination)
        {
            // simpler to cope with... Just write all the bytes from the source to the destination
            destination.Write(source, 0, source.Length);
            // We have a flush to make sure the buffers are written out
            destination.Flush();
        }

        public static string DeCompress(char[] compressedData)
        {
            // Chars above 255 lose their high byte in the cast below.
            byte[] buffer = new byte[compressedData.Length];

            // Each char holds one byte value; the cast keeps only its low 8 bits.
            for (int i = 0; i < compressedData.Length; i++)
            {
                buffer[i] = (byte)compressedData[i];
            }
            return DeCompress(buffer);
        }

        public static string DeCompress(byte[] compressedData)
        {
            using (MemoryStream stream = new MemoryStream())
            {
                // Write the given stream to the memory buffer
                stream.Write(compressedData, 0, compressedData.Length);
                // Rewinding is required; otherwise the copy would read from the end and decompress
                // nothing.
                stream.Position = 0;

                // Let's call our internal method that contains the functionality for this method to allow me to write new overloads
                return DeCompress(stream);
            }
        }

        public static byte[] Compress(byte[] unCompressedData)
        {
            // Stays empty if compression throws, because the catch below swallows the error.
            byte[] bytes = new byte[0];
            using (MemoryStream byteStream = new MemoryStream())
            {
                using (ZOutputStream compressionStream = new ZOutputStream(byteStream, zlibConst.Z_BEST_COMPRESSION))
                {
                    compressionStream.Position = 0;
                    // Full flush makes Flush emit all pending compressed output, so byteStream can
                    // be read before the stream is disposed.
                    compressionStream.FlushMode = zlibConst.Z_FULL_FLUSH;

                    try
                    {
                        // Takes the given stream and copies it into the compressionStream for compressing
                        CopyStream(unCompressedData, compressionStream);
                        compressionStream.finish();

                        // Now we've compressed it, copy it to a byte stream to be assigned to our array passed in for returning
                        byteStream.Position = 0;

                        // Declare the bytes to return and assign an appropriate value
                        bytes = new byte[byteStream.Length];

                        // Read it in
                        byteStream.Read(bytes, 0, (int)byteStream.Length);
                    }
                    catch
                    {
                    }
                }
            }
            return bytes;
        }
    }
}
