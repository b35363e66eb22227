using System;
using System.IO;
using System.Reflection;
using System.Text;
using ICSharpCode.SharpZipLib.Zip;
using Melmevo.Compression;
using Xunit;

namespace Melmevo.Tests.Compression
{
    public class CompressionTests
    {
        private static readonly byte[] Data = Encoding.GetEncoding("iso-8859-1").GetBytes(string.Concat(System.Linq.Enumerable.Repeat("$VBOX 123.45,-0.5,speed\r\n", 40)) + "\u00e9");
        private static readonly string Text = new string(Array.ConvertAll(Data, b => (char)b));

        [Fact]
        public void ZlibFormats_RoundTrip()
        {
            byte[] zlib = ZLib.Compress(Data);
            byte[] util = ZipDataUtil.CompressData(Data);
            byte[] firmware = Firmware.Compress(Data);

            Assert.True(zlib.Length > 2 && zlib.Length < Data.Length);
            Assert.Equal(Text, ZLib.DeCompress(zlib));
            Assert.Equal(Text, ZipDataUtil.UnCompressData(Array.ConvertAll(util, b => (char)b)));
            Assert.Equal(Text, Firmware.DeCompress(firmware));
            // A complete zlib stream from SharpZipLib inflates through the zlib path too.
            Assert.Equal(Text, ZLib.DeCompress(firmware));
        }

        [Fact]
        public void ZlibCompress_GivesACompleteStream()
        {
            // SharpZipLib's inflater reads to the final block and checksum, so it fails on a stream without them.
            Assert.Equal(Text, Firmware.DeCompress(ZLib.Compress(Data)));
            Assert.Equal(Text, Firmware.DeCompress(ZipDataUtil.CompressData(Data)));
        }

        [Fact]
        public void ZLib_DeCompress_NotZlibData_Throws()
        {
            Assert.ThrowsAny<Exception>(() => ZLib.DeCompress(Encoding.ASCII.GetBytes("not compressed at all")));
        }

        // ZipFolderUtil.TarCompress/TarExtract hand straight on to the internal Tar.DoWork; the form itself needs a display.
        private static void TarDoWork(string archive, string directory, TarCompressionMode mode, TarOperation operation)
        {
            Type tar = typeof(ZLib).Assembly.GetType("Melmevo.Compression.Tar");
            tar.GetMethod("DoWork", BindingFlags.Instance | BindingFlags.NonPublic)
               .Invoke(Activator.CreateInstance(tar, true), new object[] { archive, directory, mode, operation, OnZipComplete.HideMessage });
        }

        [Fact]
        public void Tar_RoundTrip_EachCompressionMode()
        {
            string root = Path.Combine(Path.GetTempPath(), "melmevo-tar-" + Guid.NewGuid().ToString("N"));
            string source = Path.Combine(root, "source");
            Directory.CreateDirectory(Path.Combine(source, "sub"));
            File.WriteAllBytes(Path.Combine(source, "sub", "run1.vbo"), Data);
            try
            {
                foreach (TarCompressionMode mode in Enum.GetValues(typeof(TarCompressionMode)))
                {
                    string archive = Path.Combine(root, mode + ".tar");
                    string target = Path.Combine(root, "out" + mode);
                    TarDoWork(archive, source, mode, TarOperation.Create);
                    TarDoWork(archive, target, mode, TarOperation.Extract);
                    Assert.Equal(Data, File.ReadAllBytes(Path.Combine(target, "sub", "run1.vbo")));
                }
            }
            finally
            {
                Directory.Delete(root, true);
            }
        }

        [Fact]
        public void Tar_Create_BareArchiveNameAndRelativeFolder()
        {
            string root = Path.Combine(Path.GetTempPath(), "melmevo-tar-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Path.Combine(root, "source", "sub"));
            File.WriteAllBytes(Path.Combine(root, "source", "sub", "run1.vbo"), Data);
            string current = Directory.GetCurrentDirectory();
            try
            {
                Directory.SetCurrentDirectory(root);
                TarDoWork("logs.tar", "source", TarCompressionMode.Gzip, TarOperation.Create);
                TarDoWork(Path.Combine(root, "logs.tar"), Path.Combine(root, "out"), TarCompressionMode.Gzip, TarOperation.Extract);
                Assert.Equal(Data, File.ReadAllBytes(Path.Combine(root, "out", "sub", "run1.vbo")));
            }
            finally
            {
                Directory.SetCurrentDirectory(current);
                Directory.Delete(root, true);
            }
        }

        private static CompressionStatus ExtractZip(string password, out byte[] extracted)
        {
            string root = Path.Combine(Path.GetTempPath(), "melmevo-zip-" + Guid.NewGuid().ToString("N"));
            string archive = root + ".zip";
            using (var zip = new ZipOutputStream(File.Create(archive)) { Password = "secret" })
            {
                zip.PutNextEntry(new ZipEntry("logs/run1.vbo"));
                zip.Write(Data, 0, Data.Length);
            }

            CompressionStatus? status = null;
            EventHandler<CompressionCompleteEventArgs> done = (s, e) => status = e.status;
            Zip.OnComplete += done;
            try
            {
                Zip.Extract(archive, root, password);
                // Extract adds a backslash to the folder before joining the entry name.
                string file = Path.Combine(root + "\\", "logs/run1.vbo");
                extracted = File.Exists(file) ? File.ReadAllBytes(file) : null;
                return status.Value;
            }
            finally
            {
                Zip.OnComplete -= done;
                File.Delete(archive);
                if (Directory.Exists(root + "\\")) Directory.Delete(root + "\\", true);
                if (Directory.Exists(root)) Directory.Delete(root, true);
            }
        }

        [Fact]
        public void Zip_Extract_WithPassword()
        {
            Assert.Equal(CompressionStatus.Ok, ExtractZip("secret", out byte[] extracted));
            Assert.Equal(Data, extracted);
        }

        [Fact]
        public void Zip_Extract_WrongPassword_Throws()
        {
            // The counting pass already reads the entry, so a wrong password throws before extraction starts
            // (ZipCrypto's one check byte lets 1 wrong password in 256 through to a failing inflate instead).
            Assert.ThrowsAny<ICSharpCode.SharpZipLib.SharpZipBaseException>(() => ExtractZip("wrong", out _));
        }
    }
}
