// Stand-in for the QuaneniaSoftware.Shared.Wpf library (QuaneniaSoftware.Windows.Controls): an
// expander whose opening and closing are animated; the stand-in opens and closes at once.
using System.Windows.Controls;

namespace QuaneniaSoftware.Windows.Controls
{
    public class AnimatedExpander : Expander
    {
    }
}
