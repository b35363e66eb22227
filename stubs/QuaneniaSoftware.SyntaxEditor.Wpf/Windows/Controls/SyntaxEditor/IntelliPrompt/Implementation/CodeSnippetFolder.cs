// Stand-in for the QuaneniaSoftware SyntaxEditor's CodeSnippetFolder: the snippets of a folder's snippet files (the XML
// snippet format: CodeSnippet elements with a Header holding Title and Shortcut and a Snippet holding Code), its
// subfolders as child folders.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace QuaneniaSoftware.Windows.Controls.SyntaxEditor.IntelliPrompt.Implementation
{
    public class CodeSnippetFolder : ICodeSnippetFolder
    {
        public CodeSnippetFolder(string name)
        {
            this.Name = name;
        }

        public string Name { get; private set; }

        public IList<ICodeSnippetFolder> Folders { get; } = new List<ICodeSnippetFolder>();

        public IList<ICodeSnippet> Snippets { get; } = new List<ICodeSnippet>();

        public static CodeSnippetFolder LoadFrom(string path, string name)
        {
            var folder = new CodeSnippetFolder(name);
            if (!Directory.Exists(path))
            {
                return folder;
            }

            foreach (string file in Directory.GetFiles(path, "*.xml").Concat(Directory.GetFiles(path, "*.snippet")))
            {
                XDocument document = XDocument.Load(file);
                foreach (XElement snippet in document.Descendants().Where(e => e.Name.LocalName == "CodeSnippet"))
                {
                    XElement header = snippet.Elements().FirstOrDefault(e => e.Name.LocalName == "Header");
                    string Read(XElement parent, string element) => parent?.Elements().FirstOrDefault(e => e.Name.LocalName == element)?.Value ?? string.Empty;
                    XElement body = snippet.Elements().FirstOrDefault(e => e.Name.LocalName == "Snippet");
                    folder.Snippets.Add(new CodeSnippet(Read(header, "Title"), Read(header, "Shortcut"), Read(body, "Code")));
                }
            }

            foreach (string directory in Directory.GetDirectories(path))
            {
                folder.Folders.Add(LoadFrom(directory, Path.GetFileName(directory)));
            }

            return folder;
        }
    }

    public class CodeSnippet : ICodeSnippet
    {
        public CodeSnippet(string title, string shortcut, string text)
        {
            this.Title = title;
            this.Shortcut = shortcut;
            this.Text = text;
        }

        public string Title { get; private set; }

        public string Shortcut { get; private set; }

        public string Text { get; private set; }
    }
}
