using Melmevo.VBOXTestSuite.PluginBase.MultipleRunsTest;

namespace Melmevo.VBOXTestSuite.PluginBase
{
    public partial class PluginServiceBase
    {
        /// <summary>Whether one of the plug-in's own ribbon commands (by its key) can be pressed; all can unless the plug-in's service says.</summary>
        public virtual bool CanEnablePluginSpecificCommand(PluginViewModelBase plugin, string commandKey)
        {
            return true;
        }

        /// <summary>The user moved the cursor of a graph or the map: the positions of every session it moved in.</summary>
        protected virtual void OnMapOrGraphPositionChanged(PluginViewModelBase plugin, PositionsChangedEventArgs args)
        {
        }

        /// <summary>Shows a plug-in specific layout context.</summary>
        protected void ShowOrHideContextIfExists(PluginViewModelBase plugin, LayoutContext context)
        {
            ShowOrHideContextIfExists(plugin, context, true);
        }

        /// <summary>Hides (or shows again) the line results grid of a plug-in whose runs have line results.</summary>
        protected void ToggleLineResultsGrid(PluginViewModelBase plugin, bool hide)
        {
            if (plugin is MultipleRunsTestViewModel multipleRunsPlugin)
            {
                multipleRunsPlugin.HideLineResultGrid = hide;
            }
        }
    }
}
