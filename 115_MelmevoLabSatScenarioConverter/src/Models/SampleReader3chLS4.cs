/*
 * Streams the samples of a three-channel LabSat 4 data file in the order A, B, C. The file is read
 * from its start in buffers that hold whole superblocks of three equal-sized channel blocks. Each
 * 8-byte word of each block is split into samples of 2 × quantization bits, most significant
 * first. Each sample is returned left-aligned in a ulong for the caller to shift into place.
 */
using System.Collections.Generic;
using System.IO;

namespace Melmevo.LabSatScenarioConverter.Models
{
    /// <summary>
    /// Provides methods to read samples from the 3-channel LabSat 4 data file.
    /// </summary>
    internal sealed class SampleReader3chLS4
    {
        private const int SixtyFourMegabytes = 1024 * 1024 * 64;
        private static readonly ulong[] bitMasks = new ulong[] { 0UL, 0xC000000000000000, 0xF000000000000000 };
        private readonly FileStream inputStream;
        private readonly byte[] buffer;
        private readonly int channelBlockSize;
        private readonly int blockSize;
        private readonly int shift;
        private readonly int samplesInWord;
        private readonly int wordsInChannelBlock;
        private readonly ulong msbSampleBitMask;

        public SampleReader3chLS4(FileStream inputStream, int channelBlockSize, int quantization)
        {
            this.inputStream = inputStream;
            this.channelBlockSize = channelBlockSize;
            this.blockSize = 3 * channelBlockSize;
            // The buffer holds the largest whole number of three-block superblocks within 64 MiB,
            // so a full read never splits a superblock.
            int bufferSize = SixtyFourMegabytes / blockSize * blockSize;
            this.buffer = new byte[bufferSize];
            this.shift = 2 * quantization;
            // Gives 32 samples per word for 1-bit data and 16 for 2-bit data.
            this.samplesInWord = 64 / this.shift;
            this.wordsInChannelBlock = channelBlockSize >> 3;
            this.msbSampleBitMask = bitMasks[quantization];
        }

        /// <summary>
        /// Reads samples from the LabSat 4 file.
        /// </summary>
        /// <returns>An <see cref="IEnumerable{T}"/> of channel samples.</returns>
        /// <remarks>
        /// Works with the specific case of 3-channel LS4 files:
        /// - Equal quantization
        /// - Equal division factor
        /// - Sample rate 16 MS/s
        /// - No simulated signals
        /// </remarks>
        public IEnumerable<ulong> GetSamples()
        {
            // Because the method is an iterator, this runs on the first MoveNext rather than when
            // GetSamples is called. The stream is rewound so the whole file is read.
            if (this.inputStream.Position > 0)
            {
                this.inputStream.Seek(0, SeekOrigin.Begin);
            }

            int bytesRead = this.inputStream.Read(this.buffer, 0, this.buffer.Length);
            while (bytesRead >= 8)
            {
                int blockOffset = 0;
                while (blockOffset < bytesRead)
                {
                    int offsetA = blockOffset;
                    int offsetB = offsetA + this.channelBlockSize;
                    int offsetC = offsetB + this.channelBlockSize;
                    for (int wordCountdown = this.wordsInChannelBlock; wordCountdown > 0; wordCountdown--)
                    {
                        ulong wordA = System.BitConverter.ToUInt64(this.buffer, offsetA);
                        ulong wordB = System.BitConverter.ToUInt64(this.buffer, offsetB);
                        ulong wordC = System.BitConverter.ToUInt64(this.buffer, offsetC);
                        offsetA += 8;
                        offsetB += 8;
                        offsetC += 8;

                        for (int i = this.samplesInWord; i > 0; i--)
                        {
                            // Samples stay in the top bits, e.g. for 1-bit data one of 0,
                            // 0x4000000000000000, 0x8000000000000000 or 0xC000000000000000.
                            yield return wordA & this.msbSampleBitMask;
                            wordA <<= this.shift;
                            yield return wordB & this.msbSampleBitMask;
                            wordB <<= this.shift;
                            yield return wordC & this.msbSampleBitMask;
                            wordC <<= this.shift;
                        }
                    }

                    blockOffset += this.blockSize;
                }

                bytesRead = this.inputStream.Read(this.buffer, 0, this.buffer.Length);
            }
        }
    }
}
