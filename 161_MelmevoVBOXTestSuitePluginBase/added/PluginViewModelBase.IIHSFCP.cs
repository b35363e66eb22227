namespace Melmevo.VBOXTestSuite.PluginBase
{
    public abstract partial class PluginViewModelBase
    {
        /// <summary>True for the plug-ins whose runs can be exported in the ISO MME format; none by default.</summary>
        public virtual bool SupportsIsoMmeExport => false;
    }
}
