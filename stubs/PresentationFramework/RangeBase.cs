// Stand-in for PresentationFramework's RangeBase (see the project file).
namespace System.Windows.Controls.Primitives
{
    public class RangeBase : Control
    {
    }
}
