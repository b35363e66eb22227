// Stand-in for PresentationCore's CommandManager (see the project file).
namespace System.Windows.Input
{
    public static class CommandManager
    {
        /// <summary>Raised when commands should check again whether they can run.</summary>
        public static event EventHandler RequerySuggested;

        public static void InvalidateRequerySuggested() => RequerySuggested?.Invoke(null, EventArgs.Empty);
    }
}
