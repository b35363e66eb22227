// Stand-in for PresentationFramework's GroupBox (see the project file).
namespace System.Windows.Controls
{
    public class GroupBox : ContentControl
    {
    }
}
