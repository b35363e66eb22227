// Stand-in for the ribbon group (see the project file).
namespace System.Windows.Controls.Ribbon
{
    public class RibbonGroup : HeaderedItemsControl
    {
    }
}
