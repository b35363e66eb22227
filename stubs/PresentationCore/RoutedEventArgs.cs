// Stand-in for PresentationCore's RoutedEventArgs (see the project file).
namespace System.Windows
{
    public class RoutedEventArgs : EventArgs
    {
    }
}
