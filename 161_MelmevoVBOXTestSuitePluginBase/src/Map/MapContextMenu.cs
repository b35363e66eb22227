/*
 * A WPF Menu subclass that adds no behaviour of its own.
 */
using System.Windows.Controls;

namespace Melmevo.VBOXTestSuite.PluginBase.Map
{
    public class MapContextMenu : Menu
    {
        public MapContextMenu()
        {
        }
    }
}
