namespace Melmevo.VBoxFileProcessor
{
    using System;
    using System.ComponentModel.Composition;

    /// <summary>
    /// Marks a plug-in's view model: exports it to the host through MEF under the plug-in base
    /// type, with the product code, name and registration need as metadata.
    /// </summary>
    [MetadataAttribute]
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false)]
    [CLSCompliant(false)]
    public class VBoxFileProcessorPluginAttribute : ExportAttribute, IProductIdentifier
    {
        public VBoxFileProcessorPluginAttribute()
            : base(typeof(VBoxFileProcessorPluginBase))
        {
        }

        public string ProductIdentifier { get; set; }

        public string ProductName { get; set; }

        public bool RequiresRegistration { get; set; }
    }
}
