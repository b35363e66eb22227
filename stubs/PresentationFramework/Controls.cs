// Stand-in for PresentationFramework's control classes (see the project file).
namespace System.Windows
{
    public class FrameworkElement : UIElement
    {
        public object DataContext { get; set; }
    }
}

namespace System.Windows.Controls
{
    public class Control : FrameworkElement
    {
    }

    public class ContentControl : Control
    {
    }

    public class UserControl : ContentControl
    {
    }

    public class ItemsControl : Control
    {
    }

    public class HeaderedItemsControl : ItemsControl
    {
    }

    public class MenuItem : HeaderedItemsControl
    {
    }
}
