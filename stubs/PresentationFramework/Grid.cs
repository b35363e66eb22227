// Stand-in for PresentationFramework's Grid (see the project file).
namespace System.Windows.Controls
{
    public class Grid : FrameworkElement
    {
    }
}
