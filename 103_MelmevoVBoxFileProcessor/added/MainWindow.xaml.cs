namespace VBOXFileProcessor
{
    using System.Windows;

    /// <summary>
    /// The main window: the plug-ins found, by category, with their licence state.
    /// </summary>
    public partial class MainWindow : Window
    {
        public MainWindow()
        {
            this.InitializeComponent();
        }
    }
}
