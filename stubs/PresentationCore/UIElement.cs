// Stand-in for PresentationCore's element base (see the project file).
namespace System.Windows
{
    public class UIElement : DependencyObject
    {
    }
}
