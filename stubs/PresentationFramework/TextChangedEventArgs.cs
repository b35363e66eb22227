// Stand-in for PresentationFramework's TextChangedEventArgs (see the project file).
namespace System.Windows.Controls
{
    public class TextChangedEventArgs : RoutedEventArgs
    {
    }
}
