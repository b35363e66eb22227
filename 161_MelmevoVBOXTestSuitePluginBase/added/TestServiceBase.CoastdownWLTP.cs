namespace Melmevo.VBOXTestSuite.PluginBase
{
    public abstract partial class TestServiceBase<PluginType, TestResultType, LineResultType>
    {
        /// <summary>A button of the plug-in's own ribbon group was pressed: the plug-in's service is told which, with the plug-in as its type.</summary>
        public override void OnPressingPluginSpecificCommand(PluginViewModelBase plugin, string commandKey)
        {
            OnPressingPluginSpecificCommand((PluginType)plugin, commandKey);
        }

        public virtual void OnPressingPluginSpecificCommand(PluginType plugin, string commandKey)
        {
            base.OnPressingPluginSpecificCommand(plugin, commandKey);
        }
    }
}
