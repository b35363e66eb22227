extern alias GalviVanJapan;

using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using Xunit;
using Model = GalviVanJapan::Melmevo.VBox.Setup.Model;
using UserDefinition = GalviVanJapan::Melmevo.VBox.Setup.UserDefinition;
using Users = GalviVanJapan::Melmevo.VBox.Setup.Users;

namespace Melmevo.Tests.SetupModules.GalviVan_Japan
{
    /// <summary>
    /// The GalviVan (Japan) module's operator list (117's Users over its Model): the names are read
    /// from the settings image where the layout's operator record points, the selected operator from
    /// byte 0x112, and the list is written back with its record (address, count - 1, structure id 1).
    /// </summary>
    public class UsersTests
    {
        private const int NamesAddress = 600;

        [Fact]
        public void Operators_AreReadFromTheImage_AndWrittenBackWithTheAddedName()
        {
            byte[] image = new byte[Marshal.SizeOf(typeof(Model.EepromDefinition))];
            // a signature above 0x01000600 (big-endian, 16378-16381): the image is in the new layout
            image[16378] = 0x01;
            image[16379] = 0x00;
            image[16380] = 0x06;
            image[16381] = 0x01;
            // the operator record of the layout: address 600, two names (count - 1 of three entries), structure 1
            BitConverter.GetBytes(NamesAddress).CopyTo(image, 0x1F8);
            BitConverter.GetBytes((ushort)2).CopyTo(image, 0x1FC);
            BitConverter.GetBytes((ushort)1).CopyTo(image, 0x1FE);
            Encoding.ASCII.GetBytes("Ann\0Bob\0").CopyTo(image, NamesAddress);
            image[0x112] = 1; // the second name

            var model = new Model(image);
            var users = new Users(model.eeprom);

            Assert.Equal(new[] { null, "Ann", "Bob" }, users.Defined.Select(u => u.Name).ToArray());
            Assert.Equal("Bob", users.SelectedItem.Name);

            users.Defined.Add(new UserDefinition { Name = "Cy" });
            users.SelectedItem = users.Defined[1];
            List<byte> data = image.ToList();
            int index = NamesAddress;
            users.AddData(data, ref index);

            // "Ann\0Bob\0Cy\0": 4 + 4 + 3 bytes after 600
            Assert.Equal(611, index);
            Assert.Equal("Ann\0Bob\0Cy\0", Encoding.ASCII.GetString(data.ToArray(), NamesAddress, 11));
            Assert.Equal(NamesAddress, BitConverter.ToInt32(data.ToArray(), 0x1F8));
            Assert.Equal(3, BitConverter.ToUInt16(data.ToArray(), 0x1FC));
            Assert.Equal(1, BitConverter.ToUInt16(data.ToArray(), 0x1FE));
            Assert.Equal(0, data[0x112]); // Ann, the first name
            Assert.True(users.IsModified);
        }
    }
}
