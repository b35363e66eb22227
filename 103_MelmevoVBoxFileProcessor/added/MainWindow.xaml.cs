namespace VBOXFileProcessor
{
    using System.Collections.ObjectModel;
    using System.Windows;
    using Melmevo.VBoxFileProcessor;
    using Melmevo.WPF.Utilities;

    /// <summary>
    /// The main window: the plug-ins found, by category, with their licence state.
    /// </summary>
    public partial class MainWindow : Window
    {
        public MainWindow()
        {
            this.InitializeComponent();
        }

        /// <summary>The plug-ins loaded at start, for the about box.</summary>
        public ObservableCollection<Plugin> Plugins { get; set; }

        private void OnAbout(object sender, RoutedEventArgs e)
        {
            DialogService.MyInstance.ShowDialog(this, new AboutDialogViewModel(this.Plugins, null));
        }
    }
}
