// Stand-in for PresentationFramework's TextBox (see the project file).
namespace System.Windows.Controls
{
    public class TextBox : Control
    {
    }
}
