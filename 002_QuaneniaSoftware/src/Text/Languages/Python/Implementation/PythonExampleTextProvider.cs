using QuaneniaSoftware.Text.Languages;
using System.CodeDom.Compiler;

#nullable enable

namespace QuaneniaSoftware.Text.Languages.Python.Implementation {
    [GeneratedCode("LanguageDesigner", "14.2.610.0")]
    public class PythonExampleTextProvider: IExampleTextProvider {

        public string ExampleText {
            get {
                return QuaneniaSoftware.Internal.StringTable.GetString(65528);
            }
        }

        public PythonExampleTextProvider() {
            QuaneniaSoftware.Internal.InternalUtilities.Initialize();
        }
    }
}
