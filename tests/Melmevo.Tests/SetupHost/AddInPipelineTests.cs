using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection.Metadata;
using System.Reflection.PortableExecutable;
using Xunit;

namespace Melmevo.Tests.SetupHost
{
    /// <summary>
    /// The VBox Setup host (076) finds its module finder and module add-ins through System.AddIn
    /// (AddInStore.Update and FindAddIns over a pipeline root), which Mono lacks: the host's own
    /// output folder is read as AddInStore reads a pipeline root, each segment folder for the types
    /// that carry that segment's attribute, by their metadata.
    /// </summary>
    public class AddInPipelineTests
    {
        private static string HostFolder
        {
            get
            {
                string tests = Path.GetDirectoryName(typeof(AddInPipelineTests).Assembly.Location);
                string configuration = Path.GetFileName(Path.GetDirectoryName(tests));
                return Path.GetFullPath(Path.Combine(tests, "..", "..", "..", "..", "..", "076_MelmevoVBoxSetupHost", "bin", configuration, "net48"));
            }
        }

        /// <summary>The base types' names of the types in a folder's assemblies that carry the System.AddIn attribute named.</summary>
        private static List<string> Marked(string folder, string attributeName)
        {
            var bases = new List<string>();
            foreach (string file in Directory.GetFiles(folder, "*.dll", SearchOption.AllDirectories))
            {
                using (var pe = new PEReader(File.OpenRead(file)))
                {
                    if (!pe.HasMetadata)
                    {
                        continue;
                    }

                    MetadataReader metadata = pe.GetMetadataReader();
                    foreach (TypeDefinition type in metadata.TypeDefinitions.Select(metadata.GetTypeDefinition))
                    {
                        foreach (CustomAttribute attribute in type.GetCustomAttributes().Select(metadata.GetCustomAttribute))
                        {
                            if (attribute.Constructor.Kind == HandleKind.MemberReference
                                && metadata.GetMemberReference((MemberReferenceHandle)attribute.Constructor).Parent is EntityHandle parent
                                && parent.Kind == HandleKind.TypeReference
                                && metadata.GetString(metadata.GetTypeReference((TypeReferenceHandle)parent).Namespace).StartsWith("System.AddIn")
                                && metadata.GetString(metadata.GetTypeReference((TypeReferenceHandle)parent).Name) == attributeName)
                            {
                                bases.Add(type.BaseType.Kind == HandleKind.TypeReference ? metadata.GetString(metadata.GetTypeReference((TypeReferenceHandle)type.BaseType).Name) : null);
                            }
                        }
                    }
                }
            }

            return bases;
        }

        [Fact]
        public void TheHostsOutputHoldsEachSegmentInItsFolderAndAnAddInForEachAddInView()
        {
            // the finder's pipeline and the module's: two of each segment
            Assert.Equal(2, Marked(Path.Combine(HostFolder, "Contracts"), "AddInContractAttribute").Count);
            Assert.Equal(2, Marked(Path.Combine(HostFolder, "AddInSideAdapters"), "AddInAdapterAttribute").Count);
            Assert.Equal(2, Marked(Path.Combine(HostFolder, "AddInViews"), "AddInBaseAttribute").Count);
            Assert.Equal(2, Marked(Path.Combine(HostFolder, "HostSideAdapters"), "HostAdapterAttribute").Count);

            // the add-ins in a folder below AddIns with the set-up core they run on, and without the
            // add-in view, which System.AddIn loads from AddInViews
            string addIns = Path.Combine(HostFolder, "AddIns");
            Assert.Equal(new[] { "MelmevoModuleAddInView", "MelmevoModuleFinderAddInView" }, Marked(addIns, "AddInAttribute").OrderBy(b => b));
            string folder = Directory.GetDirectories(addIns).Single();
            Assert.True(File.Exists(Path.Combine(folder, "Melmevo.VBox.Setup.dll")));
            Assert.False(File.Exists(Path.Combine(folder, "Melmevo.VBox.Setup.AddIn.AddInView.dll")));
        }
    }
}
