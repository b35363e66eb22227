using System;
using System.ComponentModel;
using System.IO;
using System.Linq;
using Melmevo.LabSatScenarioConverter.Models;
using Melmevo.LabSatScenarioConverter.ViewModels;
using Xunit;

namespace Melmevo.Tests.LabSat
{
    public class ScenarioConverterTests : IDisposable
    {
        private readonly string source = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"), "in")).FullName;
        private readonly string destination = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"), "out")).FullName;

        public void Dispose()
        {
            Directory.Delete(Path.GetDirectoryName(source), true);
            Directory.Delete(Path.GetDirectoryName(destination), true);
        }

        /// <summary>
        /// An .LS2/.LS3 header: length at offset 12, then section 2 (radio settings) from offset 16.
        /// </summary>
        private static byte[] Header(byte oscillator, byte quantizationCode, byte channelA, byte channelB, byte channelC = 255)
        {
            var settings = new byte[21];
            settings[0] = oscillator;
            settings[1] = quantizationCode;
            settings[4] = channelA;
            settings[5] = channelB;
            settings[19] = (byte)(channelC == 255 ? 0 : 1);
            settings[20] = channelC;
            var header = new byte[16 + 6 + settings.Length + 5];
            BitConverter.GetBytes(header.Length).CopyTo(header, 12);
            header[16] = 2;
            BitConverter.GetBytes(settings.Length).CopyTo(header, 18);
            settings.CopyTo(header, 22);
            return header;
        }

        private string Ls4Ini(string name, int channels, params int[] quantizations)
        {
            var lines = new[] { "[config]", "OP_MODE=LS4", "OSC=OCXO", "SMP=16368000", $"CHN={channels}" }.ToList();
            for (int i = 0; i < channels; i++)
            {
                lines.Add($"QUAN_{"ABC"[i]}={quantizations[i]}");
                lines.Add($"BW_DIV_{"ABC"[i]}=1");
            }

            for (int i = 0; i < channels; i++)
            {
                lines.AddRange(new[] { $"[channel {"ABC"[i]}]", $"CF{"ABC"[i]}={1575420000 + i}", $"BW{"ABC"[i]}=10000000", $"BUF_SIZE_{"ABC"[i]}=8" });
            }

            File.WriteAllLines(Path.Combine(source, name + ".ini"), lines);
            return Path.Combine(source, name + ".LS4");
        }

        private static ulong[] Words(string path)
        {
            var bytes = File.ReadAllBytes(path);
            return Enumerable.Range(0, bytes.Length / 8).Select(i => BitConverter.ToUInt64(bytes, i * 8)).ToArray();
        }

        [Fact]
        public void Ls2ToLs3w_SkipsHeader_InvertsAndReordersOneBitSamples_WritesIni()
        {
            var ls2 = Path.Combine(source, "drive.LS2");
            File.WriteAllBytes(ls2, Header(1, 0, 0, 1).Concat(new byte[] { 0, 1, 2, 3, 4, 5, 6, 7 }).ToArray());

            new Ls2Ls3ToLs3wConverter(ScenarioType.LabSat2, ls2, ScenarioType.LabSat3W, destination, null, new DoWorkEventArgs(null)).Convert();

            Assert.Equal(new byte[] { 0xF9, 0xF8, 0xFB, 0xFA, 0xFD, 0xFC, 0xFF, 0xFE }, File.ReadAllBytes(Path.Combine(destination, "drive.LS3W")));
            var ini = File.ReadAllLines(Path.Combine(destination, "drive.ini"));
            Assert.Contains("OSC=TCXO", ini);
            Assert.Contains("QUA=1", ini);
            Assert.Contains("CHN=2", ini);
            Assert.Contains("SFT=4", ini);
            Assert.Contains("CFA=1575420010", ini);
            Assert.Contains("CFB=1601718756", ini);
        }

        [Fact]
        public void Ls3ToLs3w_JoinsSegmentsOfATripleConstellationRecording()
        {
            var first = Path.Combine(source, "walk_0000.LS3");
            File.WriteAllBytes(first, Header(0, 6, 0, 1, 2).Concat(new byte[8]).ToArray());
            File.WriteAllBytes(Path.Combine(source, "walk_0001.LS3"), new byte[16]);

            new Ls2Ls3ToLs3wConverter(ScenarioType.LabSat3, first, ScenarioType.LabSat3W, destination, null, new DoWorkEventArgs(null)).Convert();

            // Every 8 input bytes give one word; zero samples become ones, the top 4 bits stay clear.
            var words = Words(Path.Combine(destination, "walk.LS3W"));
            // The first segment's header is skipped, the other segments are converted whole: 8 / 8 + 16 / 8 words.
            Assert.Equal(3, words.Length);
            Assert.Equal(0x0FFFFFFFFFFFFFFFUL, words.Last());
            var ini = File.ReadAllLines(Path.Combine(destination, "walk.ini"));
            Assert.Contains("CHN=3", ini);
            Assert.Contains("SFT=6", ini);
            Assert.Contains("CFC=1561098010", ini);
        }

        [Fact]
        public void Ls2ToLs3AndBack_GivesTheSameFile()
        {
            var ls2 = Path.Combine(source, "loop.LS2");
            var original = Header(1, 4, 0, 255).Concat(Enumerable.Range(0, 64).Select(i => (byte)(i * 37))).ToArray();
            File.WriteAllBytes(ls2, original);
            var ls3Folder = Directory.CreateDirectory(Path.Combine(destination, "ls3")).FullName;

            new Ls2ToLs3Converter(ScenarioType.LabSat2, ls2, ScenarioType.LabSat3, ls3Folder, null, new DoWorkEventArgs(null)).Convert();
            new Ls2ToLs3Converter(ScenarioType.LabSat3, Path.Combine(ls3Folder, "loop_0000.LS3"), ScenarioType.LabSat2, destination, null, new DoWorkEventArgs(null)).Convert();

            Assert.Equal(original, File.ReadAllBytes(Path.Combine(destination, "loop.LS2")));
        }

        [Fact]
        public void Ls4ToLs3w_TwoChannels_InterleavesSamples()
        {
            var ls4 = Ls4Ini("two", 2, 1, 1);
            File.WriteAllBytes(ls4, Enumerable.Repeat((byte)0xFF, 8).Concat(new byte[8]).ToArray());

            new Ls4ToLs3wConverter(ScenarioType.LabSat4, ls4, ScenarioType.LabSat3W, destination, null, new DoWorkEventArgs(null)).Convert();

            // A's 1-bit samples (all ones) and B's (all zeros) alternate from the top bit down.
            Assert.Equal(new[] { 0xCCCCCCCCCCCCCCCCUL, 0xCCCCCCCCCCCCCCCCUL }, Words(Path.Combine(destination, "two.LS3W")));
            var ini = File.ReadAllLines(Path.Combine(destination, "two.ini"));
            Assert.Contains("OSC=OCXO", ini);
            Assert.Contains("SMP=16368000", ini);
            Assert.Contains("SFT=4", ini);
            Assert.Contains("CFB=1575420001", ini);
        }

        [Fact]
        public void Ls4ToLs3w_ThreeChannels_PacksFifteenSamplesPerWord()
        {
            var ls4 = Ls4Ini("three", 3, 2, 2, 2);
            File.WriteAllBytes(ls4, Enumerable.Repeat((byte)0xFF, 8).Concat(new byte[16]).ToArray());

            new Ls4ToLs3wConverter(ScenarioType.LabSat4, ls4, ScenarioType.LabSat3W, destination, null, new DoWorkEventArgs(null)).Convert();

            // 16 two-bit I/Q samples per channel: rounds of A (0xF), B, C below a clear top nibble.
            Assert.Equal(new[] { 0x0F00F00F00F00F00UL, 0x0F00F00F00F00F00UL, 0x0F00F00F00F00F00UL, 0x0F00000000000000UL },
                         Words(Path.Combine(destination, "three.LS3W")));
            Assert.Contains("SFT=12", File.ReadAllLines(Path.Combine(destination, "three.ini")));
        }

        [Fact]
        public void Ls4ToLs3w_MixedQuantization_WritesNothing()
        {
            var ls4 = Ls4Ini("mixed", 2, 1, 2);
            File.WriteAllBytes(ls4, new byte[16]);

            new Ls4ToLs3wConverter(ScenarioType.LabSat4, ls4, ScenarioType.LabSat3W, destination, null, new DoWorkEventArgs(null)).Convert();

            Assert.Empty(Directory.GetFiles(destination));
        }

        [Fact]
        public void Ls2Ls3ToLs3w_CancelPending_StopsAfterFirstChunkAndFlagsCancel()
        {
            var ls2 = Path.Combine(source, "cancel.LS2");
            File.WriteAllBytes(ls2, Header(0, 0, 0, 255).Concat(new byte[16]).ToArray());
            var worker = new BackgroundWorker { WorkerSupportsCancellation = true, WorkerReportsProgress = true };
            worker.CancelAsync();
            var args = new DoWorkEventArgs(null);

            new Ls2Ls3ToLs3wConverter(ScenarioType.LabSat2, ls2, ScenarioType.LabSat3W, destination, worker, args).Convert();

            Assert.True(args.Cancel);
        }
    }
}
