extern alias GalviVanJapan;

using System.IO;
using System.Runtime.Serialization;
using System.Text;
using System.Xml;
using Xunit;
using UserDefinition = GalviVanJapan::Melmevo.VBox.Setup.UserDefinition;
using Users = GalviVanJapan::Melmevo.VBox.Setup.Users;

namespace Melmevo.Tests.SetupModules.GalviVan_Japan
{
    /// <summary>
    /// The GalviVan (Japan) module's operator list (117's Users) saved to and loaded from the
    /// settings XML. (Its constructor reads the 16 KB settings image by value, which Mono's JIT
    /// cannot compile, so the list is made without it, as the settings load fills it.)
    /// </summary>
    public class UsersTests
    {
        [Fact]
        public void OperatorNameStartingWithADigitAndHoldingAnApostrophe_IsSavedAndLoadedBack()
        {
            var users = (Users)FormatterServices.GetUninitializedObject(typeof(Users));
            users.Defined.Add(new UserDefinition());
            users.Defined.Add(new UserDefinition { Name = "2nd O'Neil" });
            users.SelectedItem = users.Defined[1];
            var file = new StringBuilder();
            using (XmlWriter writer = XmlWriter.Create(file))
            {
                users.WriteXml(writer);
            }

            var loaded = (Users)FormatterServices.GetUninitializedObject(typeof(Users));
            using (XmlReader reader = XmlReader.Create(new StringReader(file.ToString())))
            {
                reader.MoveToContent();
                loaded.ReadXml(reader);
            }

            Assert.Equal("2nd O'Neil", loaded.Defined[1].Name);
            Assert.Same(loaded.Defined[1], loaded.SelectedItem);
        }
    }
}
