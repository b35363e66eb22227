// Stand-in for PresentationFramework's Label (see the project file).
namespace System.Windows.Controls
{
    public class Label : ContentControl
    {
    }
}
