// Stand-in for PresentationFramework's ComboBox (see the project file).
namespace System.Windows.Controls
{
    public class ComboBox : ItemsControl
    {
    }
}
