// Stand-in for PresentationFramework's CheckBox (see the project file).
namespace System.Windows.Controls
{
    public class CheckBox : ContentControl
    {
    }
}
