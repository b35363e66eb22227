namespace Melmevo.VBoxFileProcessor
{
    using System;
    using System.ComponentModel.Composition;

    /// <summary>
    /// Marks a plug-in's view: exports it through MEF under <see cref="ContractName"/>, matched to
    /// its view model by the product code.
    /// </summary>
    [MetadataAttribute]
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false)]
    public class VBoxFileProcessorPluginUIAttribute : ExportAttribute, IProductIdentifierUI
    {
        /// <summary>The contract the views are exported and imported under.</summary>
        public const string ContractName = "VBoxFileProcessorPluginUI";

        public VBoxFileProcessorPluginUIAttribute()
            : base(ContractName, typeof(object))
        {
        }

        public string ProductIdentifier { get; set; }

        public string ProductName { get; set; }
    }
}
