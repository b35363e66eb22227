using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using Melmevo.LabSatScenarioConverter.ViewModels;

namespace Melmevo.LabSatScenarioConverter.Models
{
    /// <summary>
    /// Converts between LabSat 2 (.LS2) and LabSat 3 (.LS3) files. Both hold the same header and the same sample
    /// packing (<see cref="Ls2Ls3ToLs3wConverter"/> reads them alike); a LabSat 2 recording is one file, a LabSat 3
    /// recording a folder of segments read in name order (name_0000.LS3, name_0001.LS3, ...) whose first holds
    /// the header. LabSat 2 holds at most two channels, so a three-channel LabSat 3 file is refused.
    /// </summary>
    public class Ls2ToLs3Converter : ConverterBase
    {
        /// <summary>
        /// The largest LabSat 3 segment, that of a LabSat scenario part (2 GB).
        /// </summary>
        private const long SegmentLength = 2147483648L;

        private const int BufferLength = 1024 * 1024;

        public Ls2ToLs3Converter(ScenarioType sourceType, string sourcePath, ScenarioType destinationType, string destinationPath, BackgroundWorker backgroundWorker, DoWorkEventArgs doWorkEventArgs)
            : base(sourceType, sourcePath, destinationType, destinationPath, backgroundWorker, doWorkEventArgs)
        {
        }

        /// <exception cref="NotSupportedException">The LabSat 3 file has a third channel, which LabSat 2 can't hold.</exception>
        public override void Convert()
        {
            string name = Path.GetFileNameWithoutExtension(SourcePath);
            if (SourceType == ScenarioType.LabSat2 && DestinationType == ScenarioType.LabSat3)
            {
                Copy(new[] { SourcePath }, i => Path.Combine(DestinationPath, $"{name}_{i:0000}.LS3"), SegmentLength);
            }
            else if (SourceType == ScenarioType.LabSat3 && DestinationType == ScenarioType.LabSat2)
            {
                var inputFilePaths = Directory.EnumerateFiles(Path.GetDirectoryName(SourcePath))
                    .Where(f => Path.GetExtension(f)?.ToUpper() == ".LS3")
                    .OrderBy(f => f)
                    .ToList();
                Ls2Ls3ToLs3wConverter.GetFileProperties(inputFilePaths.First(), SourceType, out var constellations, out _, out _);
                if (constellations.Length > 2)
                {
                    throw new NotSupportedException($"File format conversion not supported: {SourcePath} has {constellations.Length} channels, LabSat 2 holds two");
                }

                if (name.EndsWith("_0000"))
                {
                    name = name.Substring(0, name.Length - "_0000".Length);
                }

                Copy(inputFilePaths, i => Path.Combine(DestinationPath, name + ".LS2"), long.MaxValue);
            }
        }

        /// <summary>
        /// Copies the input files one after another into output files of at most outputLength bytes each,
        /// reporting progress and stopping on cancel as the other converters do.
        /// </summary>
        private void Copy(IReadOnlyList<string> inputFilePaths, Func<int, string> outputFilePath, long outputLength)
        {
            long totalLength = inputFilePaths.Sum(p => new FileInfo(p).Length);
            long progress = 0;
            int previousPercentage = 0;
            int outputIndex = 0;
            long outputUsed = 0;
            var buffer = new byte[BufferLength];
            var output = new FileStream(outputFilePath(outputIndex), FileMode.Create, FileAccess.Write);
            try
            {
                foreach (string path in inputFilePaths)
                {
                    using (var input = new FileStream(path, FileMode.Open, FileAccess.Read))
                    {
                        int bytesRead;
                        while ((bytesRead = input.Read(buffer, 0, BufferLength)) > 0)
                        {
                            for (int offset = 0; offset < bytesRead;)
                            {
                                if (outputUsed == outputLength)
                                {
                                    output.Dispose();
                                    output = new FileStream(outputFilePath(++outputIndex), FileMode.Create, FileAccess.Write);
                                    outputUsed = 0;
                                }

                                int count = (int)Math.Min(bytesRead - offset, outputLength - outputUsed);
                                output.Write(buffer, offset, count);
                                offset += count;
                                outputUsed += count;
                            }

                            progress += bytesRead;
                            if (BackgroundWorker != null)
                            {
                                if (BackgroundWorker.CancellationPending)
                                {
                                    DoWorkEventArgs.Cancel = true;
                                    return;
                                }

                                int percentage = (int)((100.0 * progress / totalLength) - 1);
                                if (percentage > previousPercentage)
                                {
                                    previousPercentage = percentage;
                                    BackgroundWorker.ReportProgress(percentage);
                                }
                            }
                        }
                    }
                }
            }
            finally
            {
                output.Dispose();
            }
        }
    }
}
