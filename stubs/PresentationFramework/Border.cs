// Stand-in for PresentationFramework's Border (see the project file).
namespace System.Windows.Controls
{
    public class Border : FrameworkElement
    {
    }
}
