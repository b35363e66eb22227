// Stand-in for PresentationFramework's DataGridColumn (see the project file).
namespace System.Windows.Controls
{
    public abstract class DataGridColumn
    {
    }
}
