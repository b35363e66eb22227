// Stand-in for the QuaneniaSoftware text framework's SyntaxLanguageDefinitionSerializer: reads a language definition (an XML
// document whose root names the language) into a language. The stand-in takes the language's key; its lexer, parser and
// other services are registered by the caller.
using System.IO;
using System.Xml.Linq;

namespace QuaneniaSoftware.Text.Implementation
{
    public class SyntaxLanguageDefinitionSerializer
    {
        public ISyntaxLanguage LoadFromStream(Stream stream)
        {
            XElement root = XDocument.Load(stream).Root;
            string key = (string)root.Attribute("LanguageKey") ?? (string)root.Attribute("Key") ?? root.Name.LocalName;
            return new SyntaxLanguage(key);
        }
    }
}
