using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Melmevo.Core;
using Melmevo.FileRoutines;
using Xunit;

namespace Melmevo.Tests.FileRoutines
{
    public class SettingsFileTests
    {
        [Fact]
        public void AVersion101FileKeepsItsDataFirstPaddedTo128Bytes()
        {
            string file = Path.Combine(Path.GetTempPath(), "fr-rsf-" + Guid.NewGuid().ToString("N") + ".rsf");
            byte[] data = Enumerable.Range(1, 110).Select(i => (byte)i).ToArray();
            string xml = "<MelmevoModuleSettings version=\"1.0.1\"><Module ModelNumber=\"15\" SubType=\"170\" FirmwareVersion=\"0.0.0\" SerialNumber=\"1\">" +
                "<Data Length=\"110\">" + BitConverter.ToString(data).Replace("-", "") + "</Data></Module></MelmevoModuleSettings>";
            new TripleDESEncryption().Encrypt(new MemoryStream(Encoding.UTF8.GetBytes(xml)), file);
            byte[] loaded = null;
            var extraData = new List<(MelmevoSettingsFiles.RsfExtraData, object)>();

            Assert.True(MelmevoSettingsFiles.Load(file, 15, 0xAA, new Version(0, 0, 0), null, ref loaded, ref extraData, out string error, out _), error);
            Assert.Equal(data.Concat(new byte[18]), loaded);
            System.IO.File.Delete(file);
        }
    }
}
