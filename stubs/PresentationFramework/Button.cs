// Stand-in for PresentationFramework's Button (see the project file).
namespace System.Windows.Controls
{
    public class Button : ContentControl
    {
    }
}
