// Stand-in for PresentationFramework's TextBlock (see the project file).
namespace System.Windows.Controls
{
    public class TextBlock : FrameworkElement
    {
    }
}
