namespace VBOXFileProcessor
{
    using System.Collections.ObjectModel;
    using System.Windows;
    using Melmevo.VBoxFileProcessor;
    using Melmevo.WPF.Utilities;
    using Microsoft.Win32;
    using Strings = Melmevo.VBoxFileProcessor.Properties.Resources;

    /// <summary>
    /// The main window: the plug-ins found, by category, to pick one and see its view; the input
    /// file(s) to open and the export to save the output through (MainWindowViewModel's run).
    /// </summary>
    public partial class MainWindow : Window
    {
        public MainWindow()
        {
            this.InitializeComponent();
        }

        /// <summary>The plug-ins loaded at start, for the about box.</summary>
        public ObservableCollection<Plugin> Plugins { get; set; }

        /// <summary>The plug-ins by category, as the window lists them.</summary>
        public System.Collections.Generic.IEnumerable<PluginCategory> Categories { get; set; }

        /// <summary>The plug-in picked, whose view is shown and whose view model the run applies.</summary>
        private Plugin SelectedPlugin { get; set; }

        private MainWindowViewModel Run => (MainWindowViewModel)this.DataContext;

        private void OnAbout(object sender, RoutedEventArgs e)
        {
            DialogService.MyInstance.ShowDialog(this, new AboutDialogViewModel(this.Plugins, this.SelectedPlugin));
        }

        private void OnPluginSelected(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            if (e.AddedItems.Count == 1 && e.AddedItems[0] is Plugin plugin)
            {
                this.SelectedPlugin = plugin;
                this.PluginView.Content = plugin.View;
                this.Run.Plugin = plugin.ViewModel;
            }
        }

        private async void OnOpen(object sender, RoutedEventArgs e)
        {
            var dialog = new OpenFileDialog
            {
                Title = this.Run.ExpectsMultipleFiles ? Strings.MultipleFiles : Strings.OpenFile,
                Filter = "VBO (*.vbo)|*.vbo",
                Multiselect = this.Run.ExpectsMultipleFiles
            };
            if (dialog.ShowDialog(this) == true)
            {
                await this.Run.OpenFilesAsync(dialog.FileNames);
            }
        }

        private async void OnProcess(object sender, RoutedEventArgs e)
        {
            var export = this.Run.SelectedExport;
            if (export == null)
            {
                return;
            }

            // The overwrite question is the dialog's own (OverwritePrompt).
            var dialog = new SaveFileDialog
            {
                DefaultExt = export.FileExtension,
                Filter = export.FileTypeDescription + " (*." + export.FileExtension + ")|*." + export.FileExtension
            };
            if (dialog.ShowDialog(this) == true)
            {
                await this.Run.ProcessAsync(dialog.FileName);
            }
        }
    }
}
