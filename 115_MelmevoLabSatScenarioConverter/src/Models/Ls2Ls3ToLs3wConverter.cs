/*
 * Converts a LabSat 2 recording (one .LS2 file) or a LabSat 3 recording (a folder of .LS3 files)
 * into one .LS3W data file plus a matching .ini. GetFileProperties reads the binary header to get
 * the constellation list, quantization and oscillator, and WriteLs3wIniFile writes the .ini from
 * these before any data is written. The data after the header is then read in chunks of up to 100
 * MiB. ConvertToLs3w re-encodes each chunk on its own, in groups of 8 bytes. Progress and
 * cancellation pass through the BackgroundWorker and DoWorkEventArgs supplied to the base class.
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
    /// Provides methods to convert .LS2 or .LS3 files to .LS3W format.
    /// </summary>
    /// <remarks>
    /// The following features are not yet implemented, and will cause a "file format conversion not supported" MessageBox to be shown:
    /// - 2-channel 2-bit format (.LS2 or .LS3), the corresponding .LS3W format is 4-channel 2-bit.
    /// - 4-bit format with constellation other than WAAS (3-channel 2-bit .LS2 or .LS3 input files).
    /// </remarks>
    public class Ls2Ls3ToLs3wConverter : ConverterBase
    {
        /// <summary>
        /// Size of the reusable read buffer, 104,857,600 bytes. Because it is a multiple of 8,
        /// every full chunk splits into the whole 8-byte groups that ConvertToLs3w expects.
        /// </summary>
        private const int OneHundredMegabytes = 1024 * 1024 * 100;
        /// <summary>
        /// Masks for the 2-bit one-channel re-encoding. XOR with 204 (11001100) inverts bits 7, 6,
        /// 3 and 2. 153 (10011001) keeps bits 7, 4, 3 and 0 in place, 68 (01000100) picks bits 6
        /// and 2 to move down one, and 34 (00100010) picks bits 5 and 1 to move up one. The net
        /// effect in each nibble is an inversion of two bits and then a swap of the middle pair.
        /// Example: 0x00 becomes 0xCC, then 0x88 | 0x22 | 0x00 = 0xAA.
        /// </summary>
        private const int TwoBitConversionMask = 204;
        private const int IHQLMask = 153;
        private const int QHMask = 68;
        private const int ILMask = 34;
        /// <summary>
        /// Read once per process from the entry assembly's file and written to the SRC line of
        /// every generated .ini.
        /// </summary>
        private static readonly string executableFileVersion = FileVersionInfo.GetVersionInfo(Assembly.GetEntryAssembly().Location).FileVersion;
        /// <summary>
        /// Maps each constellation that GetFileProperties can return to the value written as that
        /// channel's CF entry. GetFileProperties only yields values 0 to 2, so the lookup in
        /// WriteLs3wIniFile always finds a key.
        /// </summary>
        private static readonly Dictionary<Constellation, int> frequencyBands = new Dictionary<Constellation, int>
        {
            { Constellation.Gps, 1575420010 },
            { Constellation.Glonass, 1601718756 },
            { Constellation.BeiDou, 1561098010 },
        };
        /// <summary>
        /// Channel names indexed by position in the constellation array. GetFileProperties yields
        /// at most three constellations, so three names are enough.
        /// </summary>
        private readonly string[] channelNames = new string[] { "A", "B", "C" };

        /// <summary>
        /// Initializes a new instance of the <see cref="Ls2Ls3ToLs3wConverter"/> class.
        /// </summary>
        /// <param name="sourceType">Source file type.</param>
        /// <param name="sourcePath">Source file path.</param>
        /// <param name="destinationType">Destination file type.</param>
        /// <param name="destinationPath">Destination file path.</param>
        /// <param name="backgroundWorker">Background worker instance.</param>
        /// <param name="doWorkEventArgs">Event triggered by the background worker.</param>
        public Ls2Ls3ToLs3wConverter(ScenarioType sourceType, string sourcePath, ScenarioType destinationType, string destinationPath, BackgroundWorker backgroundWorker, DoWorkEventArgs doWorkEventArgs)
            : base(sourceType, sourcePath, destinationType, destinationPath, backgroundWorker, doWorkEventArgs)
        {
        }

        /// <inheritdoc/>
        public override void Convert()
        {
            // Only .LS3W output is handled. Any other destination, or a source other than LabSat2
            // or LabSat3, returns without creating a file.
            if (DestinationType == ScenarioType.LabSat3W)
            {
                if (SourceType == ScenarioType.LabSat2)
                {
                    Convert2To3W();
                }
                else if (SourceType == ScenarioType.LabSat3)
                {
                    Convert3To3W();
                }
            }
        }

        /// <summary>
        /// Handles a single .LS2 file. The header fixes the channel layout, the .ini is written
        /// next to the output first, and the data after the header is then re-encoded chunk by
        /// chunk.
        /// </summary>
        public void Convert2To3W()
        {
            // The output keeps the source base name in the destination folder, e.g. run1.LS2
            // becomes run1.LS3W. FileMode.Create overwrites an existing file of that name.
            string destinationFilePath = Path.Combine(DestinationPath, Path.GetFileNameWithoutExtension(SourcePath) + ".LS3W");

            using (var output = new FileStream(destinationFilePath, FileMode.Create, FileAccess.Write))
            using (var input = new FileStream(SourcePath, FileMode.Open, FileAccess.Read))
            {
                // Progress is measured against the whole file length, header included, so the
                // skipped header bytes never count toward the percentage.
                long totalLength = new FileInfo(SourcePath).Length;
                long progress = 0;
                int previousPercentage = 0;
                GetFileProperties(SourcePath, SourceType, out var constellations, out int quantization, out var oscillatorType);
                int channelCount = constellations.Length;
                WriteLs3wIniFile(destinationFilePath, constellations, quantization, oscillatorType);
                // GetHeaderLength leaves the stream just after the length field, so an explicit
                // seek is needed to land on the first data byte.
                int headerLength = GetHeaderLength(input);
                input.Seek(headerLength, SeekOrigin.Begin);
                var inputBuffer = new byte[OneHundredMegabytes];

                int bytesRead;
                do
                {
                    // A read shorter than 8 bytes ends the loop, and those trailing bytes are not
                    // converted.
                    bytesRead = input.Read(inputBuffer, 0, OneHundredMegabytes);
                    if (bytesRead < 8)
                    {
                        break;
                    }
                    ConvertToLs3w(output, bytesRead, inputBuffer, channelCount, quantization);
                    progress += bytesRead;

                    if (BackgroundWorker != null)
                    {
                        if (BackgroundWorker.CancellationPending)
                        {
                            // On cancellation the output keeps the chunks already written; the
                            // using blocks still close both streams.
                            DoWorkEventArgs.Cancel = true;
                            break;
                        }

                        // Example: 50 MB done out of 200 MB gives 25 - 1 = 24. The value never
                        // exceeds 99 and is reported only when it rises.
                        int percentage = (int)((100.0 * progress / totalLength) - 1);
                        if (percentage > previousPercentage)
                        {
                            previousPercentage = percentage;
                            BackgroundWorker.ReportProgress(percentage);
                        }
                    }
                }
                while (bytesRead >= 8);
            }
        }

        /// <summary>
        /// Handles a LabSat 3 recording split across files. Every .LS3 file in the source file's
        /// folder is joined, in path order, into one .LS3W output.
        /// </summary>
        public void Convert3To3W()
        {
            string outputFileName = Path.GetFileNameWithoutExtension(SourcePath);
            // A source named run_0000.LS3 yields run.LS3W; other names are kept whole.
            if (outputFileName.EndsWith("_0000"))
            {
                outputFileName = outputFileName.Substring(0, outputFileName.Length - "_0000".Length);
            }

            string destinationFilePath = Path.Combine(DestinationPath, outputFileName + ".LS3W");

            using (var output = new FileStream(destinationFilePath, FileMode.Create, FileAccess.Write))
            {
                // The query is deferred, so Any, Sum, First and the foreach each enumerate the
                // folder again. The extension check ignores case, and files are picked up whatever
                // their base name.
                var inputFilePaths = Directory.EnumerateFiles(Path.GetDirectoryName(SourcePath))
                    .Where(f => Path.GetExtension(f)?.ToUpper() == ".LS3")
                    .OrderBy(f => f);

                if (!inputFilePaths.Any())
                {
                    // With no .LS3 file in the folder, only the empty output file created above is
                    // left and no .ini is written.
                    return;
                }

                long totalLength = inputFilePaths.Select(p => new FileInfo(p).Length).Sum();
                long progress = 0;
                int previousPercentage = 0;
                // The channel layout and the .ini come from the first file alone, and every later
                // file is converted with that same layout.
                GetFileProperties(inputFilePaths.First(), SourceType, out var constellations, out int quantization, out var oscillatorType);
                int channelCount = constellations.Length;
                WriteLs3wIniFile(destinationFilePath, constellations, quantization, oscillatorType);
                var inputBuffer = new byte[OneHundredMegabytes];

                // As in Convert2To3W, the header of the first file is skipped; the other files are
                // converted from byte 0.
                string firstFilePath = inputFilePaths.First();
                foreach (string p in inputFilePaths)
                {
                    using (var input = new FileStream(p, FileMode.Open, FileAccess.Read))
                    {
                        if (p == firstFilePath)
                        {
                            int headerLength = GetHeaderLength(input);
                            input.Seek(headerLength, SeekOrigin.Begin);
                        }

                        int bytesRead;

                        do
                        {
                            bytesRead = input.Read(inputBuffer, 0, OneHundredMegabytes);
                            if (bytesRead < 8)
                            {
                                break;
                            }
                            ConvertToLs3w(output, bytesRead, inputBuffer, channelCount, quantization);
                            progress += bytesRead;

                            if (BackgroundWorker != null)
                            {
                                if (BackgroundWorker.CancellationPending)
                                {
                                    DoWorkEventArgs.Cancel = true;
                                    // This uses return rather than break so that cancellation also
                                    // ends the outer loop over files.
                                    return;
                                }

                                // Progress accumulates across all files against their combined
                                // length.
                                int percentage = (int)((100.0 * progress / totalLength) - 1);
                                if (percentage > previousPercentage)
                                {
                                    previousPercentage = percentage;
                                    BackgroundWorker.ReportProgress(percentage);
                                }
                            }
                        }
                        while (bytesRead >= 8);
                    }
                }
            }
        }

        /// <summary>
        /// Convert contents of a .LS2 or .LS3 data file to .LS3W format.
        /// </summary>
        /// <param name="output">An output stream of type <see cref="FileStream"/> to which the converted data is written.</param>
        /// <param name="bytesRead">Count of bytes read from the input stream.</param>
        /// <param name="inputBuffer">Input stream buffer.</param>
        /// <param name="channelCount">Number of active channels in the file.</param>
        /// <param name="quantization">Partial quantization level of the input file: 1-bit or 2-bit.</param>
        private static void ConvertToLs3w(FileStream output, int bytesRead, byte[] inputBuffer, int channelCount, int quantization)
        {
            // The size of the input buffer should be a multiple of 8, but to be on the safe side the number of input bytes processed is specified explicitly
            if (channelCount <= 2)
            {
                // In this branch each 8 input bytes give 8 output bytes. The four byte pairs are
                // written in reverse pair order, and each byte is transformed on the way.
                var outputBuffer = new byte[8];

                if (quantization == 1)
                {
                    // LabSat2 1-bit, LabSat3 1-bit 2-channel
                    int inputIndex = 0;
                    // Example: input 00 01 02 03 04 05 06 07 gives F9 F8 FB FA FD FC FF FE. The
                    // pair (00, 01) lands in positions 6 and 7 and every bit is inverted.
                    while (inputIndex < bytesRead)
                    {
                        for (int i = 0; i < 8; i += 2)
                        {
                            uint channel0 = inputBuffer[inputIndex++];
                            outputBuffer[6 - i] = (byte)~channel0;
                            uint channel1 = inputBuffer[inputIndex++];
                            outputBuffer[7 - i] = (byte)~channel1;
                        }
                        output.Write(outputBuffer, 0, 8);
                    }
                }
                else if (channelCount == 1 && quantization == 2)
                {
                    // LabSat2 2-bit 1-channel
                    int inputIndex = 0;
                    // Uses the same pair reordering as the 1-bit branch, but each byte goes
                    // through the mask re-encoding instead of a plain inversion.
                    while (inputIndex < bytesRead)
                    {
                        for (int i = 0; i < 8; i += 2)
                        {
                            uint channel0 = inputBuffer[inputIndex++];
                            channel0 = channel0 ^ TwoBitConversionMask;
                            uint channel0Result = channel0 & IHQLMask;
                            channel0Result = channel0Result | ((channel0 & QHMask) >> 1);
                            channel0Result = channel0Result | ((channel0 & ILMask) << 1);
                            outputBuffer[6 - i] = (byte)channel0Result;

                            uint channel1 = inputBuffer[inputIndex++];
                            channel1 = channel1 ^ TwoBitConversionMask;
                            uint channel1Result = channel1 & IHQLMask;
                            channel1Result = channel1Result | ((channel1 & QHMask) >> 1);
                            channel1Result = channel1Result | ((channel1 & ILMask) << 1);
                            outputBuffer[7 - i] = (byte)channel1Result;
                        }
                    output.Write(outputBuffer, 0, 8);
                }
                }
            }
            else if (channelCount == 3 && quantization == 1)
            {
                // 1-bit 3-channel
                int inputIndex = 0;
                // Eight input bytes become one 64-bit word. Bytes 4 to 7 fill bits 0 to 29, with
                // only the low 6 bits of byte 7 used, and bytes 0 to 3 fill bits 30 upward. After
                // inversion, the final mask clears bits 60 to 63. This also drops the top two bits
                // of byte 3, leaving 60 data bits per word.
                while (inputIndex < bytesRead)
                {
                    byte[] bytes = BitConverter.GetBytes(
                        ~(
                        (ulong)inputBuffer[inputIndex++] << 30
                        | (ulong)inputBuffer[inputIndex++] << 38
                        | (ulong)inputBuffer[inputIndex++] << 46
                        | (ulong)inputBuffer[inputIndex++] << 54
                        | (ulong)inputBuffer[inputIndex++]
                        | (ulong)inputBuffer[inputIndex++] << 8
                        | (ulong)inputBuffer[inputIndex++] << 16
                        | ((ulong)inputBuffer[inputIndex++] & 0x3F) << 24)
                        & 0x0FFFFFFFFFFFFFFF);
                    // BitConverter emits the word in the machine's byte order, so output size
                    // equals input size.
                    output.Write(bytes, 0, 8);
                }
            }
        }

        /// <summary>
        /// Read constellations, quantization and oscillator type
        /// of the .LS2 or .LS3 file from its header.
        /// </summary>
        /// <param name="sourcePath">Source file path.</param>
        /// <param name="sourceType">Source file type.</param>
        /// <param name="constellations">Output value: list of constellations in the file.</param>
        /// <param name="quantization">Output value: quantization level, 1-bit or 2-bit.</param>
        /// <param name="oscillatorType">Output value: oscillator type.</param>
        internal static void GetFileProperties(string sourcePath, ScenarioType sourceType,
            out Constellation[] constellations, out int quantization, out OscillatorType oscillatorType)
        {
            // The header is read from byte 0, so the length stored at offset 12 covers the 16
            // bytes before the first section as well as the sections themselves.
            byte[] header;
            using (var input = new FileStream(sourcePath, FileMode.Open, FileAccess.Read))
            {
                int headerLength = GetHeaderLength(input);
                header = new byte[headerLength];
                input.Seek(0, SeekOrigin.Begin);
                input.Read(header, 0, headerLength);
            }

            // As used here, the payload of section 2 holds: byte 0 the oscillator, byte 1 the
            // quantization code, bytes 4 and 5 the first two constellations, and byte 19 a flag
            // that enables byte 20 as a third constellation.
            var radioSymbologyParameters = GetSectionPayload(header, 2);

            var cons = new List<Constellation>();
            // Any byte above 2 (BeiDou), such as 255, marks an absent channel and is skipped. The
            // array therefore holds zero to three entries in channel order.
            uint satConst0 = radioSymbologyParameters[4];
            if (satConst0 <= (uint)Constellation.BeiDou)
            {
                cons.Add((Constellation)satConst0);
            }

            uint satConst1 = radioSymbologyParameters[5];
            if (satConst1 <= (uint)Constellation.BeiDou)
            {
                cons.Add((Constellation)satConst1);
            }

            // Byte 20 counts only when byte 19 equals 1; otherwise the value 255 forces it to be
            // skipped.
            uint satConst2 = radioSymbologyParameters[19] == 1 ? radioSymbologyParameters[20] : 255U;
            if (satConst2 <= (uint)Constellation.BeiDou)
            {
                cons.Add((Constellation)satConst2);
            }

            constellations = cons.ToArray();

            // 2-bit is reported only for a single constellation whose byte 1 equals 4. Files with
            // several channels are always treated as 1-bit, which is why the 3-channel branch of
            // ConvertToLs3w only handles 1-bit data.
            if (constellations.Length == 1)
            {
                uint satConst = radioSymbologyParameters[1];
                quantization = satConst == 4 ? 2 : 1;
            }
            else
            {
                quantization = 1;
            }

            int oscillator = radioSymbologyParameters[0];
            // A byte 0 of 0 means OCXO, 1 means TCXO, and any other value means EXT.
            if (oscillator == 0)
            {
                oscillatorType = OscillatorType.OCXO;
            }
            else if (oscillator == 1)
            {
                oscillatorType = OscillatorType.TCXO;
            }
            else
            {
                oscillatorType = OscillatorType.EXT;
            }
        }

        /// <summary>
        /// Reads a little-endian 32-bit length at byte offset 12, leaving the stream positioned at
        /// byte 16.
        /// </summary>
        private static int GetHeaderLength(FileStream input)
        {
            input.Seek(12, SeekOrigin.Begin);
            return input.ReadByte() |
                (input.ReadByte() << 8) |
                (input.ReadByte() << 16) |
                (input.ReadByte() << 24);
        }

        /// <summary>
        /// Walks the sections starting at byte 16. Each section is a 1-byte id, one byte not read
        /// here, a 4-byte little-endian payload length, and then the payload. Example: a section at
        /// 16 with length 40 is followed by the next at 16 + 6 + 40 = 62. Returns a copy of the
        /// first matching payload, or null if no section matches.
        /// </summary>
        private static byte[] GetSectionPayload(byte[] header, int sectionId)
        {
            const int headerStart = 16;
            int sectionStart = headerStart;
            while (sectionStart < header.Length)
            {
                int sectionLength = GetSectionPayloadLength(header, sectionStart);
                if (header[sectionStart] == sectionId)
                {
                    return header.Skip(sectionStart + 6).Take(sectionLength).ToArray();
                }

                sectionStart += 6 + sectionLength;
            }

            return null;
        }

        private static int GetSectionPayloadLength(byte[] header, int sectionStart)
        {
            int lengthStart = sectionStart + 2;
            return header[lengthStart] | (header[lengthStart + 1] << 8) | (header[lengthStart + 2] << 16) | (header[lengthStart + 3] << 24);
        }

        /// <summary>
        /// Prepare text of a .ini files which can be read by LabSat 3 Wideband
        /// firmware, and save it near the .LS3W data file.
        /// </summary>
        /// <param name="dataFilePath">Path to the .LS3W data file to which the new .ini file corresponds.</param>
        /// <param name="constellations">Constellations in the file.</param>
        /// <param name="quantization">Quantization level, 1-bit or 2-bit.</param>
        /// <param name="oscillatorType">Oscillator type.</param>
        private void WriteLs3wIniFile(string dataFilePath, Constellation[] constellations, int quantization, OscillatorType oscillatorType)
        {
            string dataFileName = Path.GetFileNameWithoutExtension(dataFilePath);
            // The .ini shares the output's folder and base name, e.g. run.LS3W gets run.ini.
            // StreamWriter replaces an existing file.
            string iniFilePath = Path.Combine(Path.GetDirectoryName(dataFilePath), dataFileName) + ".ini";
            using (var writer = new StreamWriter(iniFilePath))
            {
                writer.WriteLine("#LABSAT3W config file");
                writer.WriteLine();
                writer.WriteLine("[config]");
                writer.WriteLine($"OSC={oscillatorType}");
                // The sample rate is the same fixed value for every source this class handles.
                writer.WriteLine("SMP=16368000");
                writer.WriteLine($"QUA={quantization}");
                writer.WriteLine($"CHN={constellations.Length}");
                // SFT is 2 × quantization × channel count. Two 1-bit channels or one 2-bit channel
                // give 4; three 1-bit channels give 6.
                writer.WriteLine($"SFT={2 * quantization * constellations.Length}");
                writer.WriteLine("custom_profile=ScenarioConverter");

                // Channel sections follow constellation order, so the first constellation becomes
                // channel A.
                for (int i = 0; i < constellations.Length; i++)
                {
                    string channelName = channelNames[i];
                    int frequencyBand = frequencyBands[constellations[i]];
                    writer.WriteLine();
                    writer.WriteLine("[channel " + channelName + "]");
                    writer.WriteLine($"CF{channelName}={frequencyBand}");
                    writer.WriteLine($"BW{channelName}=10000000");
                }

                writer.WriteLine();
                writer.WriteLine("[notes]");
                writer.WriteLine("SRC=ScenarioConverter " + executableFileVersion);
                writer.WriteLine("FPGA=28");
            }
        }

        private int ReportProgress(long progress, long totalLength, int percentage)
        {
            if (BackgroundWorker != null)
            {
                if (BackgroundWorker.CancellationPending)
                {
                    DoWorkEventArgs.Cancel = true;
                    return 0;
                }

                int newPercentage = (int)((100.0 * progress / totalLength) - 1);
                if (newPercentage > percentage)
                {
                    BackgroundWorker.ReportProgress(newPercentage);
                }

                return newPercentage;
            }

            return 0;
        }
    }
}
