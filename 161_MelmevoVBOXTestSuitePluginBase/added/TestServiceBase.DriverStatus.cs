namespace Melmevo.VBOXTestSuite.PluginBase
{
    public abstract partial class TestServiceBase<PluginType, TestResultType, LineResultType>
    {
        public override bool CanEnablePluginSpecificCommand(PluginViewModelBase plugin, string commandKey)
        {
            return CanEnablePluginSpecificCommand((PluginType)plugin, commandKey);
        }

        /// <summary>Whether one of the plug-in's own ribbon commands can be pressed, with the plug-in as its type.</summary>
        public virtual bool CanEnablePluginSpecificCommand(PluginType plugin, string commandKey)
        {
            return base.CanEnablePluginSpecificCommand(plugin, commandKey);
        }
    }
}
