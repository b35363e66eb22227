using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Windows;
using Melmevo.WPF.Controls;

namespace VTSWifiDataCollector
{
    /// <summary>
    /// The main window: binds to <see cref="MainWindowViewModel"/> and opens the server settings,
    /// the language dialog and the update check.
    /// </summary>
    public partial class MainWindow : Window
    {
        private readonly MainWindowViewModel viewModel = new MainWindowViewModel();
        private readonly ApplicationSettings settings = new ApplicationSettings();

        public MainWindow()
        {
            InitializeComponent();
            DataContext = viewModel;
            if (settings.AutomaticallyCheckForUpdates)
            {
                Update.Instance.CheckForUpdates(settings);
            }
        }

        private void Window_ContentRendered(object sender, EventArgs e)
        {
            // The update check's answer waits for this before it opens the updater window.
            Update.Instance.ApplicationReady = true;
        }

        private void Window_Closing(object sender, CancelEventArgs e)
        {
            viewModel.Dispose();
            viewModel.SaveSettings();
        }

        private void ServerSettings_Click(object sender, RoutedEventArgs e)
        {
            new ServerSettings { Owner = this, DataContext = viewModel }.ShowDialog();
        }

        private void Language_Click(object sender, RoutedEventArgs e)
        {
            new LanguageDialog { Owner = this }.ShowDialog();
        }

        private void CheckForUpdates_Click(object sender, RoutedEventArgs e)
        {
            Update.Instance.CheckForUpdates(settings);
        }

        private void ShowExceptionLog_Click(object sender, RoutedEventArgs e)
        {
            MessageBox.Show(this, string.Join(Environment.NewLine, viewModel.ExceptionLog), Properties.Resources.Error);
        }

        private void SelectOutputFolder_Click(object sender, RoutedEventArgs e)
        {
            var dialog = new FolderBrowserDialog { InitialDirectory = viewModel.OutputFolder };
            if (dialog.ShowDialog(this) == true)
            {
                viewModel.OutputFolder = dialog.FileName;
            }
        }

        private void OpenOutputFolder_Click(object sender, RoutedEventArgs e)
        {
            if (Directory.Exists(viewModel.OutputFolder))
            {
                Process.Start(viewModel.OutputFolder);
            }
        }
    }
}
