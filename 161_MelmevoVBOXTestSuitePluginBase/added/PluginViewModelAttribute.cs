using System;
using System.ComponentModel.Composition;

namespace Melmevo.VBOXTestSuite.PluginBase
{
    /// <summary>
    /// Exports a plug-in's view model to the host, which imports every PluginViewModelBase
    /// (with IPluginParameter metadata) and pairs it with the view exported by PluginViewAttribute
    /// under the same ProductIdentifier.
    /// </summary>
    [MetadataAttribute]
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false)]
    public class PluginViewModelAttribute : ExportAttribute
    {
        public PluginViewModelAttribute() : base(typeof(PluginViewModelBase))
        {
        }

        public string ProductIdentifier { get; set; }

        /// <summary>The group of plug-ins (PluginGroups) the plug-in is listed under; None for a plug-in of no group.</summary>
        public PluginGroups GroupIdentifier { get; set; }
    }
}
