using System;
using System.IO;

namespace Melmevo.WPF.Utilities
{
    /// <summary>
    /// Names the window that DialogService opens for a view model: by type, or by the file of the
    /// assembly that holds it and its full type name (e.g. "Program.exe", "Program.AboutDialog").
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, Inherited = true, AllowMultiple = false)]
    public sealed class DialogViewAttribute : Attribute
    {
        private readonly Type viewType;
        private readonly string assemblyFile;
        private readonly string viewTypeName;

        public DialogViewAttribute(Type viewType)
        {
            this.viewType = viewType;
        }

        public DialogViewAttribute(string assemblyFile, string viewTypeName)
        {
            this.assemblyFile = assemblyFile;
            this.viewTypeName = viewTypeName;
        }

        /// <summary>The window type; one named by assembly file is looked up when first asked for.</summary>
        public Type ViewType => this.viewType ?? Type.GetType(this.viewTypeName + ", " + Path.GetFileNameWithoutExtension(this.assemblyFile), true);
    }
}
