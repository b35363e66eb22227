namespace Melmevo.VBoxFileProcessor.Persistence
{
    using System;
    using System.ComponentModel.Composition;

    /// <summary>
    /// Marks an export (a file type the processed data can be saved as): exports it to the
    /// program through MEF under <see cref="FileProcessorExportBase"/>, found in the Plugins
    /// folder beside the plug-ins.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false)]
    [CLSCompliant(false)]
    public class FileProcessorExportAttribute : ExportAttribute
    {
        public FileProcessorExportAttribute()
            : base(typeof(FileProcessorExportBase))
        {
        }
    }
}
