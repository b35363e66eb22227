namespace Melmevo.VBoxFileProcessor.PluginBase
{
    using System;
    using System.ComponentModel.Composition;

    /// <summary>
    /// The plug-in base's namespace as the newer plug-ins name it. Their views are marked with this
    /// name: it is the base's own view export (<see cref="Melmevo.VBoxFileProcessor.VBoxFileProcessorPluginUIAttribute"/>),
    /// same contract and metadata, so the program's catalogue finds them beside the others. The other
    /// base types they use (the plug-in base, its attribute, categories, interfaces) are found in the
    /// enclosing namespace Melmevo.VBoxFileProcessor itself.
    /// </summary>
    [MetadataAttribute]
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false)]
    public sealed class VBoxFileProcessorPluginUIAttribute : Melmevo.VBoxFileProcessor.VBoxFileProcessorPluginUIAttribute
    {
    }
}
