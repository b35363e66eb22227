/*
 * Holds a fixed description of one plugin command: its key, caption, two image strings, tooltip
 * and the ePluginCommandTab it belongs to.
 */
namespace Melmevo.VBOXTestSuite.PluginBase
{
    public class PluginSpecificCommandInfo
    {
        /// <summary>
        /// Each argument is stored as given, with no null or empty checks. The get-only properties
        /// cannot change after construction.
        /// </summary>
        public PluginSpecificCommandInfo(string key, string caption, string smallImage, string largeImage, string toolTip, ePluginCommandTab commandTab)
        {
            Key = key;
            Caption = caption;
            SmallImage = smallImage;
            LargeImage = largeImage;
            ToolTip = toolTip;
            CommandTab = commandTab;
        }

        public string Key { get; }
        public string Caption { get; }
        public string SmallImage { get; }
        public string LargeImage { get; }
        public string ToolTip { get; }
        public ePluginCommandTab CommandTab { get; }
    }
}
