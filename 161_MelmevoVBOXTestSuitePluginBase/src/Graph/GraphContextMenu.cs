/*
 * A WPF Menu subclass that adds no behaviour of its own.
 */
using System.Windows.Controls;

namespace Melmevo.VBOXTestSuite.PluginBase.Graph
{
    public class GraphContextMenu : Menu
    {
        public GraphContextMenu()
        {
        }
    }
}
