namespace VBOXFileProcessor
{
    using System;
    using System.Collections.ObjectModel;
    using System.Diagnostics;
    using System.Globalization;
    using System.IO;
    using System.Linq;
    using System.Reflection;
    using System.Windows;
    using System.Windows.Controls;
    using Melmevo.Licensing;
    using Melmevo.VBoxFileProcessor;
    using Strings = Melmevo.VBoxFileProcessor.Properties.Resources;

    /// <summary>
    /// The program's start: checks the software registration (plug-ins that need it stay
    /// unavailable without it), loads the plug-ins and exports of the Plugins folder through MEF
    /// and hands them to the main window's run.
    /// </summary>
    public partial class App : Application
    {
        /// <summary>The folder beside the program that holds the plug-in assemblies.</summary>
        public const string PluginFolderName = "Plugins";

        private PluginCatalogue catalogue;

        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);

            LicensedPlugin.MainSoftwareRegistered = RegistrationEntryPoint.RegisterTheSoftware(VBoxFileProcessorPluginBase.SoftwareRegistrationCode);

            var plugins = new ObservableCollection<Plugin>();
            var exports = new System.Collections.Generic.List<Melmevo.VBoxFileProcessor.Persistence.FileProcessorExportBase>();
            string folder = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, PluginFolderName);
            if (!Directory.Exists(folder))
            {
                MessageBox.Show(string.Format(CultureInfo.CurrentCulture, Strings.UnableToLocatePluginFolder, folder), Strings.Information);
            }
            else
            {
                this.catalogue = new PluginCatalogue(folder);
                var views = this.catalogue.Views.ToList();
                foreach (var viewModel in this.catalogue.ViewModels)
                {
                    var view = views.FirstOrDefault(c => c.Metadata.ProductIdentifier == viewModel.Metadata.ProductIdentifier);
                    if (view != null)
                    {
                        VBoxFileProcessorPluginBase model = viewModel.Value;
                        plugins.Add(new Plugin((UserControl)view.Value, model, model.Category, viewModel.Metadata.ProductName, model.Description, null, null, this.catalogue.GetOtherPlugin));
                    }
                }

                exports.AddRange(this.catalogue.Exports);

                var withoutView = this.catalogue.ViewModelsWithoutView.ToList();
                if (withoutView.Count > 0)
                {
                    MessageBox.Show(string.Format(CultureInfo.CurrentCulture, Strings.UnableToLocatePluginFolder, string.Join(", ", withoutView)), Strings.Information);
                }
            }

            string version = FileVersionInfo.GetVersionInfo(Assembly.GetEntryAssembly().Location).ProductVersion;
            var window = new MainWindow
            {
                Title = string.Format(CultureInfo.CurrentCulture, Strings.Title, version),
                Plugins = plugins,
                Categories = plugins.GroupBy(c => c.Category).Select(c => new PluginCategory(c.Key, c.ToList())).ToList(),
                DataContext = new MainWindowViewModel(exports) { GetOtherPlugin = this.catalogue == null ? null : new Func<Type, Melmevo.FileRoutines.MelmevoDataFile.File.Details, VBoxFileProcessorPluginBase>(this.catalogue.GetOtherPlugin) }
            };
            this.MainWindow = window;
            window.Show();
        }

        protected override void OnExit(ExitEventArgs e)
        {
            this.catalogue?.Dispose();
            base.OnExit(e);
        }
    }
}
