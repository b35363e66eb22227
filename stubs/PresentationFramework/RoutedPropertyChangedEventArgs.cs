// Stand-in for PresentationFramework's RoutedPropertyChangedEventArgs (see the project file).
namespace System.Windows
{
    public class RoutedPropertyChangedEventArgs<T> : RoutedEventArgs
    {
    }
}
