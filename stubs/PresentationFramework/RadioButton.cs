// Stand-in for PresentationFramework's RadioButton (see the project file).
namespace System.Windows.Controls
{
    public class RadioButton : ContentControl
    {
    }
}
