using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Reflection.Metadata;
using System.Reflection.PortableExecutable;
using System.Resources;
using System.Text.RegularExpressions;
using Xunit;

namespace Melmevo.Tests.VBOXTestSuite
{
    /// <summary>
    /// The program's (015) window reaches its view model's commands: the commands that its compiled
    /// views bind (015's window with its application menu and validation messages, its home tab; 161's
    /// session and help groups of the test setup tab, bound through the plug-in's host) are the host
    /// view model's, and each command the view model declares is bound there, save those that the
    /// window's keys and closing reach. Mono draws no WPF view, so the views are read as the
    /// program's assemblies carry them (their BAML resources); the handlers behind the commands are
    /// followed through the code.
    /// </summary>
    public class HostWindowCommandsTests
    {
        private static readonly Regex BoundCommand = new Regex(@"[A-Za-z.]+Command(?![A-Za-z])");

        private static IEnumerable<string> BoundCommands(Assembly assembly, params string[] views)
        {
            using (var reader = new ResourceReader(assembly.GetManifestResourceStream(assembly.GetName().Name + ".g.resources")))
            {
                foreach (string view in views)
                {
                    reader.GetResourceData(view, out _, out byte[] baml);
                    string text = new string(baml.Select(b => (char)b).ToArray());
                    foreach (Match match in BoundCommand.Matches(text))
                    {
                        // A binding's path is a string of the BAML: its length in the byte before it.
                        int end = match.Index + match.Length;
                        int start = Enumerable.Range(match.Index, match.Length).FirstOrDefault(i => baml[i - 1] == end - i);
                        if (start != 0)
                        {
                            yield return text.Substring(start, end - start).Replace("DataContext.", string.Empty).Replace("ParentWindowViewModel.", string.Empty);
                        }
                    }
                }
            }
        }

        /// <summary>The properties of the program's type and their types' names, read from its metadata (Mono cannot load the view model: it holds a Window).</summary>
        private static Dictionary<string, string> Properties(MetadataReader metadata, string type)
        {
            return metadata.TypeDefinitions.Select(metadata.GetTypeDefinition).Single(t => metadata.GetString(t.Name) == type).GetProperties()
                .Select(metadata.GetPropertyDefinition).ToDictionary(p => metadata.GetString(p.Name), p =>
                {
                    var signature = metadata.GetBlobReader(p.Signature);
                    signature.ReadSignatureHeader();
                    signature.ReadCompressedInteger();
                    if (signature.ReadSignatureTypeCode() != SignatureTypeCode.TypeHandle)
                    {
                        return string.Empty;
                    }

                    var handle = signature.ReadTypeHandle();
                    return metadata.GetString(handle.Kind == HandleKind.TypeDefinition
                        ? metadata.GetTypeDefinition((TypeDefinitionHandle)handle).Name : metadata.GetTypeReference((TypeReferenceHandle)handle).Name);
                });
        }

        [Fact]
        public void EachCommandOfTheHostIsBoundInItsWindowAndEachBindingNamesOne()
        {
            var program = typeof(global::VBOXTestSuite.HostWindowViewModel).Assembly;
            var bound = BoundCommands(program, "src/hostwindow.baml", "src/ribbonsupport/homeribbontab.baml")
                .Concat(BoundCommands(typeof(Melmevo.VBOXTestSuite.PluginBase.PluginViewModelBase).Assembly,
                    "src/multiplerunstest/testsetupribbongroups/sessionribbongroup.baml", "src/multiplerunstest/testsetupribbongroups/helpribbongroup.baml"))
                .Distinct().ToList();

            using (var file = new PEReader(File.OpenRead(program.Location)))
            {
                var metadata = file.GetMetadataReader();
                foreach (string path in bound)
                {
                    string type = path.Split('.').Aggregate("HostWindowViewModel", (owner, name) => Properties(metadata, owner).TryGetValue(name, out string propertyType) ? propertyType : "none");
                    Assert.True(type.EndsWith("Command"), path + " is no command of the host");
                }

                // The keys reach the ribbon's folding (R); the window's closing and the test API clear all sessions.
                var reachedOtherwise = new[] { "ToggleRibbonMinimisedCommand", "ClearAllCommand" };
                var unbound = Properties(metadata, "HostWindowViewModel").Where(p => p.Value.EndsWith("Command")).Select(p => p.Key)
                    .Except(bound).Except(reachedOtherwise).ToList();
                Assert.Empty(unbound);
            }
        }
    }
}
