/*
 * Converts a LabSat 4 recording described by a companion .ini into an .LS3W data file and a new
 * .ini. ReadLS4IniFile validates the source .ini and extracts channel count, quantization, sample
 * rate, per-channel frequencies, bandwidths and block sizes. ConvertIniFile writes the new .ini,
 * and only if that succeeds does Convert open the data file for ConvertLs4ToLs3w. The data is a
 * sequence of superblocks holding one block per channel. One channel is copied as is, two are
 * interleaved word by word, and three are repacked into 60-bit payload words through
 * SampleReader3chLS4.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using Melmevo.LabSatScenarioConverter.ViewModels;

namespace Melmevo.LabSatScenarioConverter.Models
{
    /// <summary>
    /// Provides methods to convert .LS4 files to .LS3W format.
    /// </summary>
    /// <remarks>
    /// The following features are not yet implemented, and will cause a "file format conversion not supported" MessageBox to be shown:
    /// - 4-channel .LS4 files.
    /// - 3-channel .LS4 files with mixed quantization or division factors.
    /// - 3-channel .LS4 files with simulated signals.
    /// Additionally, only files with sample rate 16 MS/s can currently be converted.
    /// </remarks>
    public class Ls4ToLs3wConverter : ConverterBase
    {
        /// <summary>
        /// Upper bound for one read. The actual buffer is trimmed to a whole number of superblocks.
        /// </summary>
        private const int SixtyFourMegabytes = 1024 * 1024 * 64;
        private static readonly string executableFileVersion = FileVersionInfo.GetVersionInfo(Assembly.GetEntryAssembly().Location).FileVersion;
        private static readonly string[] channelNames = new string[] { "A", "B", "C" };
        /// <summary>
        /// Indexed by quantization: index 1 keeps the top 2 bits of a word and index 2 the top 4,
        /// i.e. one sample of 2 × quantization bits at the most significant end. Validation limits
        /// quantization to 1 or 2, so index 0 is not reached.
        /// </summary>
        private static readonly ulong[] bitMasks = new ulong[] { 0UL, 0xC000000000000000, 0xF000000000000000 };

        /// <summary>
        /// Initializes a new instance of the <see cref="Ls4ToLs3wConverter"/> class.
        /// </summary>
        /// <param name="sourceType">Source file type.</param>
        /// <param name="sourcePath">Source file path.</param>
        /// <param name="destinationType">Destination file type.</param>
        /// <param name="destinationPath">Destination file path.</param>
        /// <param name="backgroundWorker">Background worker instance.</param>
        /// <param name="doWorkEventArgs">Event triggered by the background worker.</param>
        public Ls4ToLs3wConverter(ScenarioType sourceType, string sourcePath, ScenarioType destinationType, string destinationPath, BackgroundWorker backgroundWorker, DoWorkEventArgs doWorkEventArgs)
            : base(sourceType, sourcePath, destinationType, destinationPath, backgroundWorker, doWorkEventArgs)
        {
        }

        /// <summary>
        /// Converts a .LS4 scenario into the new .LS3W format.
        /// </summary>
        public override void Convert()
        {
            // The .ini is converted first. On any validation message the method returns without
            // opening the data file, and the message is not passed on.
            string ret = ConvertIniFile(out int quantization, out var blockSizes);
            if (ret != null)
            {
                return;
            }

            // Uses the same base name as the .ini written by ConvertIniFile; FileMode.Create
            // replaces an existing file.
            string destinationFileName = Path.GetFileNameWithoutExtension(SourcePath) + ".LS3W";
            string destinationFilePath = Path.Combine(DestinationPath, destinationFileName);
            using (var inputStream = new FileStream(SourcePath, FileMode.Open, FileAccess.Read))
            using (var outputStream = new FileStream(destinationFilePath, FileMode.Create, FileAccess.Write))
            {
                ConvertLs4ToLs3w(inputStream, outputStream, quantization, blockSizes);
            }
        }

        /// <summary>
        /// Convert contents of a .LS4 .ini file into the new .ini format,
        /// and save it to the destination folder.
        /// </summary>
        /// <param name="quantization">Quantization level: 1 or 2.</param>
        /// <param name="blockSizes">An array of per-channel block sizes.</param>
        /// <returns>null on success, or an error message on failure.</returns>
        private string ConvertIniFile(out int quantization, out int[] blockSizes)
        {
            string ret = ReadLS4IniFile(SourcePath, out int channelCount, out quantization, out int sampleRate,
                out int[] frequencies, out int[] bandwidths, out blockSizes, out string oscillator, out var notes);
            if (ret != null)
            {
                return ret;
            }

            // Written to the destination folder under the source base name, matching the .LS3W
            // name chosen in Convert.
            string destinationFileName = Path.GetFileNameWithoutExtension(SourcePath) + ".ini";
            string destinationFilePath = Path.Combine(DestinationPath, destinationFileName);
            using (var writer = File.CreateText(destinationFilePath))
            {
                writer.WriteLine("#LS3W config file");
                writer.WriteLine();
                writer.WriteLine("[config]");
                // OSC is written only when the source had a non-blank value. SMP already includes
                // any division factor applied while reading.
                if (!string.IsNullOrWhiteSpace(oscillator))
                {
                    writer.WriteLine("OSC=" + oscillator);
                }
                writer.WriteLine($"SMP={sampleRate}");
                writer.WriteLine($"QUA={quantization}");
                writer.WriteLine($"CHN={channelCount}");
                // Example: three 2-bit channels give SFT=12.
                writer.WriteLine($"SFT={channelCount * quantization * 2}");
                for (int i = 0; i < channelCount; i++)
                {
                    string channelName = channelNames[i];
                    writer.WriteLine();
                    writer.WriteLine("[channel " + channelName + "]");
                    writer.WriteLine($"CF{channelName}={frequencies[i]}");
                    writer.WriteLine($"BW{channelName}={bandwidths[i]}");
                }
                // The notes section is written only when the source had notes. Source entries are
                // copied except FPGA, which is replaced by a fixed value. This converter's version
                // then goes under SRC, or under SRC2 if a SRC key in any letter case was already
                // copied.
                if (notes.Count > 0)
                {
                    writer.WriteLine();
                    writer.WriteLine("[notes]");
                    bool sourceFileType1 = false;
                    foreach (var keyValuePair in notes)
                    {
                        string keyUpper = keyValuePair.Key.ToUpperInvariant();
                        if (keyUpper != "FPGA")
                        {
                            writer.WriteLine(keyValuePair.Key + "=" + keyValuePair.Value);
                        }
                        if (!sourceFileType1 && keyUpper == "SRC")
                        {
                            sourceFileType1 = true;
                        }
                    }
                    writer.WriteLine("FPGA=28");
                    string srcKey = sourceFileType1 ? "SRC2" : "SRC";
                    writer.WriteLine(srcKey + "=ScenarioConverter " + executableFileVersion);
                }
            }

            return null;
        }

        /// <summary>
        /// Read an .LS4 scenario .ini file.
        /// </summary>
        /// <param name="sourcePath">Source file path.</param>
        /// <param name="channelCount">Channel count</param>
        /// <param name="quantization">Quantization level: 1 or 2.</param>
        /// <returns>null on success, or an error message on failure.</returns>
        internal static string ReadLS4IniFile(string sourcePath, out int channelCount, out int quantization)
        {
            // Short form for callers that need only channel count and quantization. The full
            // validation still runs, so a null result means the whole .ini passed.
            return ReadLS4IniFile(sourcePath, out channelCount, out quantization, out _, out _, out _, out _, out _, out _);
        }

        /// <summary>
        /// Read an .LS4 scenario .ini file.
        /// </summary>
        /// <param name="sourcePath">Source file path.</param>
        /// <param name="channelCount">Channel count</param>
        /// <param name="quantization">Quantization level: 1 or 2.</param>
        /// <param name="sampleRate">Sample rate.</param>
        /// <param name="frequencies">An array of per-channel center frequencies.</param>
        /// <param name="bandwidths">An array of per-channel bandwidths.</param>
        /// <param name="blockSizes">An array of per-channel block sizes.</param>
        /// <param name="oscillator">Oscillator type: INT, TCXO or OCXO.</param>
        /// <param name="notes">Any notes from the section with this name.</param>
        /// <returns>null on success, or an error message on failure.</returns>
        internal static string ReadLS4IniFile(string sourcePath, out int channelCount, out int quantization, out int sampleRate,
            out int[] frequencies, out int[] bandwidths, out int[] blockSizes, out string oscillator, out Dictionary<string, string> notes)
        {
            // Every out value is set before any early return, so a failure yields zeros, empty
            // arrays and a null oscillator. Notes may already be filled from the .ini at that
            // point.
            channelCount = 0;
            quantization = 0;
            sampleRate = 0;
            frequencies = Array.Empty<int>();
            bandwidths = Array.Empty<int>();
            blockSizes = Array.Empty<int>();
            oscillator = null;
            notes = new Dictionary<string, string>();

            string scenarioFileBasePath = Path.GetFileNameWithoutExtension(sourcePath);
            // The .ini is looked up next to the data file under the same base name, e.g. run.LS4
            // uses run.ini.
            IniFile iniFile = new IniFile(Path.Combine(Path.GetDirectoryName(sourcePath), scenarioFileBasePath + ".ini"));
            Dictionary<string, string> configSection = iniFile.GetSection("config");
            // Sections A, B and C are all fetched whatever CHN says, so the fixed per-channel
            // lookups below have a section to read.
            var channelSections = new Dictionary<string, string>[channelNames.Length];
            for (int i = 0; i < channelSections.Length; i++)
            {
                channelSections[i] = iniFile.GetSection("channel " + channelNames[i]);
            }
            notes = iniFile.GetSection("notes");

            // OP_MODE must equal "LS4" exactly, with case-sensitive comparison; a missing key
            // gives null and fails this check.
            string operatingMode = GetStringValue(configSection, "OP_MODE");
            if (operatingMode != "LS4")
            {
                return "The source file format is not LabSat 4.";
            }

            oscillator = GetStringValue(configSection, "OSC");
            // GetLongValue returns 0 for a missing or unparsable entry, so 0 is treated as absent
            // throughout the checks below.
            sampleRate = (int)GetLongValue(configSection, "SMP");
            if (sampleRate == 0)
            {
                return "The source .ini file is invalid.";
            }

            channelCount = (int)GetLongValue(configSection, "CHN");
            if (channelCount == 0)
            {
                return "The source .ini file is invalid.";
            }

            int quantizationChannel0 = (int)GetLongValue(configSection, "QUAN_A");
            int quantizationChannel1 = (int)GetLongValue(configSection, "QUAN_B");
            int quantizationChannel2 = (int)GetLongValue(configSection, "QUAN_C");
            // Only the first CHN channels are kept and zero values are dropped. A length mismatch
            // therefore catches a missing value, and also a CHN above 3. Example: CHN=2 with
            // QUAN_A=2 and QUAN_B missing gives [2], length 1, and the .ini is rejected.
            int[] quantizationLevels = new int[] { quantizationChannel0, quantizationChannel1, quantizationChannel2 }
                .Take(channelCount).Where(x => x > 0).ToArray();
            if (quantizationLevels.Length != channelCount)
            {
                return "The source .ini file is invalid.";
            }

            int[] distinctQuantizationLevels = quantizationLevels.Distinct().ToArray();
            if (distinctQuantizationLevels.Length != 1)
            {
                return "Can't convert LabSat4 files with different quantization levels for different channels";
            }

            // Levels above 2 are rejected here, so a successful read always leaves quantization at
            // 1 or 2.
            int qLevel = distinctQuantizationLevels[0];
            if (qLevel > 2)
            {
                return $"The source file quantization is {qLevel}-bit.\nOnly 1-bit and 2-bit .LS4 files can be converted to the .LS3W format";
            }
            quantization = qLevel;

            int divisionFactorChannel0 = (int)GetLongValue(configSection, "BW_DIV_A");
            int divisionFactorChannel1 = (int)GetLongValue(configSection, "BW_DIV_B");
            int divisionFactorChannel2 = (int)GetLongValue(configSection, "BW_DIV_C");
            int[] divisionFactors = new int[] { divisionFactorChannel0, divisionFactorChannel1, divisionFactorChannel2 }
                .Take(channelCount).Where(x => x > 0).ToArray();
            if (divisionFactors.Length != channelCount)
            {
                return "The source .ini file is invalid.";
            }

            if (divisionFactors.Distinct().Count() > 1)
            {
                return "Can't convert LabSat4 files with differrent bandwidth division factors for different channels";
            }

            int divisionFactor = divisionFactors[0];
            // The common factor divides the stored rate, e.g. SMP=20000000 with BW_DIV=2 gives
            // 10000000 in the new .ini.
            if (divisionFactor > 1)
            {
                sampleRate /= divisionFactor;
            }

            int frequencyChannel0 = (int)GetLongValue(channelSections[0], "CFA");
            int frequencyChannel1 = (int)GetLongValue(channelSections[1], "CFB");
            int frequencyChannel2 = (int)GetLongValue(channelSections[2], "CFC");
            int[] frequenciesLocal = new int[] { frequencyChannel0, frequencyChannel1, frequencyChannel2 }
                .Take(channelCount).Where(x => x > 0).ToArray();
            if (frequenciesLocal.Length != channelCount)
            {
                return "The source .ini file is invalid.";
            }
            frequencies = frequenciesLocal;

            int bandwidthChannel0 = (int)GetLongValue(channelSections[0], "BWA");
            int bandwidthChannel1 = (int)GetLongValue(channelSections[1], "BWB");
            int bandwidthChannel2 = (int)GetLongValue(channelSections[2], "BWC");
            int[] bandwidthsLocal = new int[] { bandwidthChannel0, bandwidthChannel1, bandwidthChannel2 }
                .Take(channelCount).Where(x => x > 0).ToArray();
            if (bandwidthsLocal.Length != channelCount)
            {
                return "The source .ini file is invalid.";
            }
            bandwidths = bandwidthsLocal;

            // ConvertLs4ToLs3w uses the sum of these block sizes as the superblock size, and the
            // first one as every channel's block size.
            int blockSizeChannel0 = (int)GetLongValue(channelSections[0], "BUF_SIZE_A");
            int blockSizeChannel1 = (int)GetLongValue(channelSections[1], "BUF_SIZE_B");
            int blockSizeChannel2 = (int)GetLongValue(channelSections[2], "BUF_SIZE_C");
            int[] blockSizesLocal = new int[] { blockSizeChannel0, blockSizeChannel1, blockSizeChannel2 }
                .Take(channelCount).Where(x => x > 0).ToArray();
            if (blockSizesLocal.Length != channelCount)
            {
                return "The source .ini file is invalid.";
            }
            blockSizes = blockSizesLocal;

            return null;
        }

        private static string GetStringValue(Dictionary<string, string> section, string key)
        {
            if (section.TryGetValue(key, out string value))
            {
                return value;
            }
            return null;
        }

        private static long GetLongValue(Dictionary<string, string> section, string key)
        {
            if (section.TryGetValue(key, out string valueStr) && long.TryParse(valueStr, out long value))
            {
                return value;
            }
            return 0;
        }

        /// <summary>
        /// Progress is counted in input bytes against the data file's length.
        /// </summary>
        private void ConvertLs4ToLs3w(FileStream inputStream, FileStream outputStream, int quantization, int[] blockSizes)
        {
            long totalLength = new FileInfo(SourcePath).Length;
            int channelCount = blockSizes.Length;
            int superblockSize = blockSizes.Sum();
            long progressByte = 0;
            int percentage = 0;

            if (channelCount == 1)
            {
                // The read size is the largest whole number of superblocks within 64 MiB, e.g. two
                // 4096-byte blocks give 8192 × 8192 = 67108864 bytes. With one channel the bytes
                // are copied unchanged.
                int maxReadSize = SixtyFourMegabytes / superblockSize * superblockSize;
                byte[] buffer = new byte[maxReadSize];
                int bytesRead = inputStream.Read(buffer, 0, maxReadSize);
                // A read shorter than 8 bytes ends the loop, and such a tail is not written.
                while (bytesRead >= 8)
                {
                    outputStream.Write(buffer, 0, bytesRead);
                    progressByte += bytesRead;
                    if (!ReportProgress(progressByte, totalLength, ref percentage))
                    {
                        return;
                    }
                    bytesRead = inputStream.Read(buffer, 0, maxReadSize);
                }
            }
            else if (channelCount == 2)
            {
                int bytesToRead = SixtyFourMegabytes / superblockSize * superblockSize;
                var inputBuffer = new byte[bytesToRead];
                var outputBuffer = new byte[bytesToRead];
                // Each superblock holds channel A's block followed by channel B's, and B's start
                // is found using A's block size.
                int channelBlockSize = blockSizes[0];
                // Each sample takes 2 × quantization bits: 2 for 1-bit data and 4 for 2-bit data.
                int shift = 2 * quantization;
                ulong sampleMask = bitMasks[quantization];
                int bytesRead = inputStream.Read(inputBuffer, 0, bytesToRead);
                while (bytesRead >= 8)
                {
                    for (int blockOffset = 0; blockOffset < bytesRead; blockOffset += superblockSize)
                    {
                        int offsetA = blockOffset;
                        int offsetB = offsetA + channelBlockSize;
                        int outputOffset = blockOffset;
                        // One 64-bit word from each channel yields two output words. Output length
                        // therefore equals input length, and the output offset stays in step with
                        // blockOffset.
                        for (int wordCountdown = channelBlockSize >> 3; wordCountdown > 0; wordCountdown--)
                        {
                            ulong wordA = BitConverter.ToUInt64(inputBuffer, offsetA);
                            ulong wordB = BitConverter.ToUInt64(inputBuffer, offsetB);
                            offsetA += 8;
                            offsetB += 8;

                            // Each input word pair fills two interleaved output words
                            for (int half = 0; half < 2; half++)
                            {
                                ulong outputWord = 0;
                                int bitPosition = 0;
                                // Samples alternate A, B, A, B from the most significant bits
                                // down. With 1-bit data, A's top two bits land in bits 63-62 and
                                // B's in 61-60, and the word fills after 16 pairs. The second pass
                                // takes the remaining 16 samples of each word.
                                while (bitPosition < 64)
                                {
                                    outputWord |= (wordA & sampleMask) >> bitPosition;
                                    wordA <<= shift;
                                    bitPosition += shift;
                                    outputWord |= (wordB & sampleMask) >> bitPosition;
                                    wordB <<= shift;
                                    bitPosition += shift;
                                }

                                BitConverter.GetBytes(outputWord).CopyTo(outputBuffer, outputOffset);
                                outputOffset += 8;
                            }
                        }
                    }

                    outputStream.Write(outputBuffer, 0, bytesRead);
                    progressByte += bytesRead;
                    if (!ReportProgress(progressByte, totalLength, ref percentage))
                    {
                        return;
                    }
                    bytesRead = inputStream.Read(inputBuffer, 0, bytesToRead);
                }
            }
            else
            {
                // Each 64-bit output word carries 60 sample bits, so the write buffer is 64/60 of
                // the read size, rounded up to a multiple of 8. Example: three 4096-byte blocks
                // give a read size of 5461 × 12288 = 67104768. The write buffer is then 71578419,
                // rounded up to 71578424.
                int bytesToRead = SixtyFourMegabytes / superblockSize * superblockSize;
                int bytesToWrite = (int)(64L * bytesToRead / 60);
                int yetAnotherValue = bytesToWrite >> 3 << 3;
                if (yetAnotherValue < bytesToWrite)
                {
                    bytesToWrite = yetAnotherValue + 8;
                }
                var localBuffer2 = new byte[bytesToWrite];
                int shift = 2 * quantization;
                ulong word3 = 0;
                int offset3 = 0;
                // Each output word starts at bit position 4, leaving its top four bits zero.
                // Samples arrive left-aligned in A, B, C order and are shifted right into place. A
                // word fills after 30 samples of 1-bit data or 15 of 2-bit data, both ending at
                // position 64.
                int inputBitPosition = 4;
                using (var samples = new SampleReader3chLS4(inputStream, blockSizes[0], quantization).GetSamples().GetEnumerator())
                {
                    while (samples.MoveNext())
                    {
                        word3 |= samples.Current >> inputBitPosition;
                        inputBitPosition += shift;
                        if (inputBitPosition >= 64)
                        {
                            BitConverter.GetBytes(word3).CopyTo(localBuffer2, offset3);
                            word3 = 0;
                            inputBitPosition = 4;
                            offset3 += 8;
                            if (offset3 >= localBuffer2.Length)
                            {
                                outputStream.Write(localBuffer2, 0, offset3);
                                // Written bytes are converted back to input bytes by 60/64, e.g.
                                // 71578424 written counts as 67104772.
                                progressByte += 60L * offset3 / 64;
                                offset3 = 0;
                                if (!ReportProgress(progressByte, totalLength, ref percentage))
                                {
                                    return;
                                }
                            }
                        }
                    }
                }

                // A partly filled last word is still written, with its unused low bits left zero.
                if (inputBitPosition > 4)
                {
                    BitConverter.GetBytes(word3).CopyTo(localBuffer2, offset3);
                    offset3 += 8;
                }

                if (offset3 > 0)
                {
                    outputStream.Write(localBuffer2, 0, offset3);
                    // Passing the full length makes the progress formula report 99.
                    ReportProgress(totalLength, totalLength, ref percentage);
                }
            }
        }

        /// <summary>
        /// Returns false only when cancellation is pending, after setting Cancel. Otherwise it
        /// reports a percentage only when that percentage rises, and stores it through the ref
        /// argument. With no BackgroundWorker it always returns true.
        /// </summary>
        private bool ReportProgress(long byteProgress, long totalLength, ref int percentage)
        {
            if (BackgroundWorker != null)
            {
                if (BackgroundWorker.CancellationPending)
                {
                    DoWorkEventArgs.Cancel = true;
                    return false;
                }

                int newPercentage = (int)((100.0 * byteProgress / totalLength) - 1);
                if (newPercentage > percentage)
                {
                    percentage = newPercentage;
                    BackgroundWorker.ReportProgress(newPercentage);
                }
            }

            return true;
        }
    }
}
