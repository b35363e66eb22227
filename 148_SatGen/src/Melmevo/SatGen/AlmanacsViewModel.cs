/*
 * Backs the almanac panel with one AlmanacViewModel per constellation (GPS, GLONASS, Galileo,
 * BeiDou, NavIC, SBAS), each tied to the edited scenario and a shared AlmanacService. Edits on
 * those child view models reach the service through their PropertyChanged events. Loads reported
 * by the service, its UseLegacyGalileo flag and scenario changes come back as UpdateAlmanacInfo
 * calls. Three commands take a child view model as their parameter: pick a file through a dialog
 * and check it against the scenario, reload a user-defined almanac, or show the file in Explorer.
 * DisposeVM detaches every handler the constructor attaches.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Input;

using Microsoft.Win32;

using Melmevo.Almanacs;
using Melmevo.Gnss;
using Melmevo.Gnss.SatGen;
using Melmevo.SatGen.Core;
using Melmevo.SatGen.Properties;
using Melmevo.Utilities;
using Melmevo.WPF.Utilities;

namespace Melmevo.SatGen
{
    /// <summary>
    /// Represents a view model for the Almanacs panel.
    /// </summary>
    internal class AlmanacsViewModel : ContextItemViewModel
    {
        /// <summary>
        /// Shared service that this view model sends mode and file changes to, and whose
        /// AlmanacLoaded and PropertyChanged events it listens to.
        /// </summary>
        private readonly AlmanacService almanacService;
        private readonly ICommand selectAlmanacCommand;
        private readonly ICommand reloadAlmanacCommand;
        private readonly ICommand openAlmanacFolderCommand;
        private readonly AlmanacProvider[] availableAlmanacProviders = Enum.GetValues(typeof(AlmanacProvider)).Cast<AlmanacProvider>().ToArray();
        /// <summary>
        /// Built with a server downloader and default storage options. Here it is used only to look
        /// up fallback folders for the file dialog in SelectAlmanac.
        /// </summary>
        private readonly AlmanacLibrary almanacLibrary = new AlmanacLibrary(new AlmanacServerDownloader(), default(AlmanacLocalStorageOptions));
        private readonly AlmanacViewModel gpsAlmanac;
        private readonly AlmanacViewModel gloAlmanac;
        private readonly AlmanacViewModel bdsAlmanac;
        private readonly AlmanacViewModel galAlmanac;
        private readonly AlmanacViewModel nmaAlmanac;
        private readonly AlmanacViewModel sbsAlmanac;

        /// <summary>
        /// Initializes a new instance of the <see cref="AlmanacsViewModel"/> class.
        /// </summary>
        /// <param name="model">Instance of the simulation model.</param>
        /// <param name="parent">The parent main VM.</param>
        /// <param name="almanacService">Instance of the almanac service.</param>
        public AlmanacsViewModel(SimulationModel model, OutputViewModel parent, AlmanacService almanacService)
            : base(model, parent)
        {
            // Assigned before the child view models are built, because each of them receives the
            // same service instance.
            this.almanacService = almanacService;

            this.availableAlmanacProviders = Enum.GetValues(typeof(AlmanacProvider)).Cast<AlmanacProvider>().ToArray();
            this.gpsAlmanac = new AlmanacViewModel(ConstellationType.GPS, this.EditedScenario, almanacService);
            this.gloAlmanac = new AlmanacViewModel(ConstellationType.Glonass, this.EditedScenario, almanacService);
            this.galAlmanac = new AlmanacViewModel(ConstellationType.Galileo, this.EditedScenario, almanacService);
            this.bdsAlmanac = new AlmanacViewModel(ConstellationType.BeiDou, this.EditedScenario, almanacService);
            this.nmaAlmanac = new AlmanacViewModel(ConstellationType.Navic, this.EditedScenario, almanacService);
            this.sbsAlmanac = new AlmanacViewModel(ConstellationType.SBAS, this.EditedScenario, almanacService);

            // Runs before any handler is attached below, so events raised during this first load
            // reach no handler here. The UpdateAlmanacInformation call inside LoadAlmanacs
            // refreshes all six child view models directly instead.
            this.LoadAlmanacs();

            this.selectAlmanacCommand = new RelayCommand(this.SelectAlmanac);
            // Reload is offered only when CanReloadAlmanac accepts the parameter, that is, only
            // for a child view model in UserDefined mode.
            this.reloadAlmanacCommand = new RelayCommand(this.ReloadAlmanac, this.CanReloadAlmanac);
            this.openAlmanacFolderCommand = new RelayCommand(this.OpenAlmanacFolder, this.CanOpenAlmanacFolder);

            // Every subscription made from here on is removed again in DisposeVM, so the two lists
            // must stay in step.
            this.almanacService.PropertyChanged += this.OnAlmanacServicePropertyChanged;
            this.almanacService.AlmanacLoaded += this.OnAlmanacLoaded;
            this.gpsAlmanac.PropertyChanged += this.OnConstellationAlmanacPropertyChanged;
            this.gloAlmanac.PropertyChanged += this.OnConstellationAlmanacPropertyChanged;
            this.galAlmanac.PropertyChanged += this.OnConstellationAlmanacPropertyChanged;
            this.bdsAlmanac.PropertyChanged += this.OnConstellationAlmanacPropertyChanged;
            this.nmaAlmanac.PropertyChanged += this.OnConstellationAlmanacPropertyChanged;
            this.sbsAlmanac.PropertyChanged += this.OnConstellationAlmanacPropertyChanged;
        }

        /// <summary>
        /// Gets a collection of the available almanac providers to choose from.
        /// </summary>
        public IReadOnlyList<AlmanacProvider> AvailableAlmanacProviders => this.availableAlmanacProviders;

        /// <summary>
        /// Gets or sets the active almanac provider
        /// </summary>
        public AlmanacProvider AlmanacProvider
        {
            // The provider lives on the edited scenario, not in this view model. When the scenario
            // reports an AlmanacProvider change, EditedScenario_PropertyChanged refreshes the
            // almanac info.
            get => this.EditedScenario.AlmanacProvider;
            set
            {
                // Skips writing an unchanged value back to the scenario.
                if (value == this.EditedScenario.AlmanacProvider)
                {
                    return;
                }

                this.EditedScenario.AlmanacProvider = value;
            }
        }

        /// <summary>
        /// Gets the GPS almanac
        /// </summary>
        public AlmanacViewModel GpsAlmanac => this.gpsAlmanac;

        /// <summary>
        /// Gets the GLONASS almanac
        /// </summary>
        public AlmanacViewModel GlonassAlmanac => this.gloAlmanac;

        /// <summary>
        /// Gets the BeiDou almanac
        /// </summary>
        public AlmanacViewModel BeiDouAlmanac => this.bdsAlmanac;

        /// <summary>
        /// Gets the GALILEO almanac
        /// </summary>
        public AlmanacViewModel GalileoAlmanac => this.galAlmanac;

        /// <summary>
        /// Gets the NAVIC almanac
        /// </summary>
        public AlmanacViewModel NavicAlmanac => this.nmaAlmanac;

        /// <summary>
        /// Gets the SBAS almanac
        /// </summary>
        public AlmanacViewModel SbasAlmanac => this.sbsAlmanac;

        /// <summary>
        /// Gets the command to select an almanac file.
        /// </summary>
        public ICommand SelectAlmanacCommand => this.selectAlmanacCommand;

        /// <summary>
        /// Gets the command to reload an almanac file.
        /// </summary>
        public ICommand ReloadAlmanacCommand => this.reloadAlmanacCommand;

        /// <summary>
        /// Gets the command to open the almanac file's folder.
        /// </summary>
        public ICommand OpenAlmanacFolderCommand => this.openAlmanacFolderCommand;

        private void LoadAlmanacs()
        {
            // Loads every constellation through the service, then pulls the results into the six
            // child view models in one pass.
            this.almanacService.LoadAlmanacs();
            this.UpdateAlmanacInformation();
        }

        private void UpdateAlmanacInformation()
        {
            // The null-conditional calls let this run even when a child view model has not been
            // assigned yet, for example if a base class call reaches here before the constructor
            // body has built them.
            this.GpsAlmanac?.UpdateAlmanacInfo(this.EditedScenario);
            this.GlonassAlmanac?.UpdateAlmanacInfo(this.EditedScenario);
            this.GalileoAlmanac?.UpdateAlmanacInfo(this.EditedScenario);
            this.BeiDouAlmanac?.UpdateAlmanacInfo(this.EditedScenario);
            this.NavicAlmanac?.UpdateAlmanacInfo(this.EditedScenario);
            this.SbasAlmanac?.UpdateAlmanacInfo(this.EditedScenario);
        }

        private void SelectAlmanac(object almanac)
        {
            // The command parameter is the child view model bound in the view. Any other object is
            // ignored.
            if (almanac is not AlmanacViewModel constellationAlmanac)
            {
                return;
            }

            string globalizationKey;
            string title;
            string fileFilter;
            string initialDirectory;
            string defaultDirectory;

            // Each case gathers four things for one constellation: the property name to notify,
            // the dialog title and filter, the folder the user last used, and a fallback folder
            // from the almanac library. The fallback depends on the simulation time, except for
            // SBAS.
            switch (constellationAlmanac.ConstellationType)
            {
                case ConstellationType.GPS:
                    globalizationKey = nameof(this.GpsAlmanac);
                    title = Resources.Almanacs_OpenGpsAlmanacDialogTitle;
                    fileFilter = Resources.Almanacs_GpsAlmanacFileFilter;

                    initialDirectory = ViewModelLocator.Settings.GpsAlmanacFolder;
                    defaultDirectory = this.almanacLibrary.GetGpsFolder(this.EditedScenario.SimulationTime);
                    break;
                case ConstellationType.Galileo:
                    globalizationKey = nameof(this.GalileoAlmanac);
                    title = Resources.Almanacs_OpenGalileoAlmanacDialogTitle;
                    fileFilter = Resources.Almanacs_GalileoAlmanacFileFilter;

                    initialDirectory = ViewModelLocator.Settings.GalileoAlmanacFolder;
                    defaultDirectory = this.almanacLibrary.GetGalileoFolder(this.EditedScenario.SimulationTime);
                    break;
                case ConstellationType.BeiDou:
                    globalizationKey = nameof(this.BeiDouAlmanac);
                    title = Resources.Almanacs_OpenBeiDouAlmanacDialogTitle;
                    fileFilter = Resources.Almanacs_BeiDouAlmanacFileFilter;

                    initialDirectory = ViewModelLocator.Settings.BeiDouAlmanacFolder;
                    defaultDirectory = this.almanacLibrary.GetBeiDouFolder(this.EditedScenario.SimulationTime);
                    break;
                case ConstellationType.Glonass:
                    globalizationKey = nameof(this.GlonassAlmanac);
                    title = Resources.Almanacs_OpenGlonassAlmanacDialogTitle;
                    fileFilter = Resources.Almanacs_GlonassAlmanacFileFilter;

                    initialDirectory = ViewModelLocator.Settings.GlonassAlmanacFolder;
                    defaultDirectory = this.almanacLibrary.GetGlonassFolder(this.EditedScenario.SimulationTime);
                    break;
                case ConstellationType.Navic:
                    globalizationKey = nameof(this.NavicAlmanac);
                    title = Resources.Almanacs_OpenNavicAlmanacDialogTitle;
                    fileFilter = Resources.Almanacs_NavicAlmanacFileFilter;

                    initialDirectory = ViewModelLocator.Settings.NavicAlmanacFolder;
                    defaultDirectory = this.almanacLibrary.GetNavicFolder(this.EditedScenario.SimulationTime);
                    break;
                case ConstellationType.SBAS:
                    globalizationKey = nameof(this.SbasAlmanac);
                    title = Resources.Almanacs_OpenSbasAlmanacDialogTitle;
                    fileFilter = Resources.Almanacs_SbasAlmanacFileFilter;

                    initialDirectory = ViewModelLocator.Settings.SbasAlmanacFolder;
                    defaultDirectory = this.almanacLibrary.GetSbasFolder();
                    break;
                default:
                    throw new Exception($"Unkown constellation type: {constellationAlmanac.ConstellationType.ToLongName()}");
            }

            // Raises a UI change notification for the constellation's own property, for example
            // GpsAlmanac, before the dialog opens.
            this.OnPropertyChangedUI(globalizationKey);

            var openFileDialog = new OpenFileDialog
                                     {
                                         CheckFileExists = true,
                                         Title = title,
                                         Filter = fileFilter,
                                         InitialDirectory = Directory.Exists(initialDirectory) ? initialDirectory : defaultDirectory,
                                     };

            if (openFileDialog.ShowDialog() == true)
            {
                var almanacPath = openFileDialog.FileName;
                var ct = constellationAlmanac.ConstellationType;
                var date = this.EditedScenario.SimulationTime;
                // The chosen file is checked for this constellation at the scenario's simulation
                // time, converted from UTC to GNSS time, against all constellations in the
                // scenario. Only a file that passes is remembered and applied.
                if (Constellation.VerifyAlmanac(almanacPath, ct, Geodetics.GnssTime.FromUtc(date), this.EditedScenario.Constellations.Values.ToArray()))
                {
                    var directory = Path.GetDirectoryName(openFileDialog.FileName);
                    // Path.GetDirectoryName gives null for a root path such as a drive root. Such
                    // a file is treated as invalid, and nothing is saved or applied.
                    if (string.IsNullOrEmpty(directory))
                    {
                        ShowInvalidAlmanacWarning(openFileDialog.FileName, constellationAlmanac.ConstellationType);
                        return;
                    }

                    // Remembers the file's folder per constellation, so the next dialog for the
                    // same constellation opens there.
                    switch (constellationAlmanac.ConstellationType)
                    {
                        case ConstellationType.GPS:
                            ViewModelLocator.Settings.GpsAlmanacFolder = directory;
                            break;
                        case ConstellationType.Galileo:
                            ViewModelLocator.Settings.GalileoAlmanacFolder = directory;
                            break;
                        case ConstellationType.BeiDou:
                            ViewModelLocator.Settings.BeiDouAlmanacFolder = directory;
                            break;
                        case ConstellationType.Glonass:
                            ViewModelLocator.Settings.GlonassAlmanacFolder = directory;
                            break;
                        case ConstellationType.Navic:
                            ViewModelLocator.Settings.NavicAlmanacFolder = directory;
                            break;
                        case ConstellationType.SBAS:
                            ViewModelLocator.Settings.SbasAlmanacFolder = directory;
                            break;
                        default:
                            throw new Exception($"Unkown constellation type: {constellationAlmanac.ConstellationType.ToLongName()}");
                    }

                    // Persists the remembered folder right away, before the path is applied.
                    ViewModelLocator.Settings.Save();

                    // The AlmanacPath case in OnConstellationAlmanacPropertyChanged is what passes
                    // a new path on to the service and adds it to the file history.
                    constellationAlmanac.AlmanacPath = openFileDialog.FileName;
                }
                else
                {
                    ShowInvalidAlmanacWarning(openFileDialog.FileName, constellationAlmanac.ConstellationType);
                }
            }
        }

        private bool CanReloadAlmanac(object almanac)
        {
            if (almanac is not AlmanacViewModel constellationAlmanac)
            {
                return false;
            }

            // Only user-defined almanacs can be reloaded. In any other mode the command is
            // disabled.
            return constellationAlmanac.AlmanacMode == AlmanacMode.UserDefined;
        }

        private void ReloadAlmanac(object almanac)
        {
            if (almanac is not AlmanacViewModel constellationAlmanac)
            {
                return;
            }

            // Reloads just this constellation through the service, then refreshes only its own
            // view model from the edited scenario.
            this.almanacService.LoadAlmanacs(constellationAlmanac.ConstellationType);
            constellationAlmanac.UpdateAlmanacInfo(this.EditedScenario);
        }

        private bool CanOpenAlmanacFolder(object almanac)
        {
            if (almanac is not AlmanacViewModel constellationAlmanac)
            {
                return false;
            }

            // Enables the command only when the child view model has a path that is not blank.
            return string.IsNullOrWhiteSpace(constellationAlmanac.AlmanacPath) == false;
        }

        private void OpenAlmanacFolder(object almanac)
        {
            if (almanac is not AlmanacViewModel constellationAlmanac)
            {
                return;
            }

            if (!string.IsNullOrEmpty(constellationAlmanac.AlmanacPath))
            {
                // Explorer's /select switch opens the containing folder with the file highlighted.
                // The path is quoted so that spaces in it survive.
                Process.Start("explorer.exe", "/select,\"" + constellationAlmanac.AlmanacPath + "\"");
            }
        }

        private static void ShowInvalidAlmanacWarning(string almanacPath, ConstellationType constellationType)
        {
            // One formatted message, built from the file name without its folder and the
            // constellation's long name, is both logged and shown to the user.
            var logMessage = string.Format(Resources.MessageBox_InvalidAlmanacFile, Path.GetFileName(almanacPath), constellationType.ToLongName());

            RLLogger.GetLogger().LogMessage(logMessage);

            ViewModelLocator.Messenger.ShowWarning(logMessage);
        }

        private void OnAlmanacServicePropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only the UseLegacyGalileo flag affects what is shown here, and it triggers a refresh
            // of all six constellations, not just Galileo.
            if (e.PropertyName == nameof(AlmanacService.UseLegacyGalileo))
            {
                this.UpdateAlmanacInformation();
            }
        }

        private void OnConstellationAlmanacPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (sender is not AlmanacViewModel almanac)
            {
                return;
            }

            // Sends the child view model's edits to the service. A mode change sets the mode. A
            // path change both sets the active file and records it in that constellation's
            // history.
            switch (e.PropertyName)
            {
                case nameof(AlmanacViewModel.AlmanacMode):
                    this.almanacService.SetAlmanacMode(almanac.ConstellationType, almanac.AlmanacMode);
                    break;
                case nameof(AlmanacViewModel.AlmanacPath):
                    this.almanacService.SetAlmanacFile(almanac.ConstellationType, almanac.AlmanacPath);
                    this.almanacService.AddAlmanacFileToHistory(almanac.ConstellationType, almanac.AlmanacPath);
                    break;
                case nameof(AlmanacViewModel.AvailableAlmanacPaths):
                    // When the available paths of any other constellation change, the SBAS almanac
                    // is reloaded and refreshed. ReloadAlmanac is called directly here, so the
                    // UserDefined check in CanReloadAlmanac does not apply.
                    if (almanac.ConstellationType != ConstellationType.SBAS)
                    {
                        this.ReloadAlmanac(this.SbasAlmanac);
                    }

                    break;
            }
        }

        private void OnAlmanacLoaded(object sender, Utilities.EventArgs<ConstellationType> e)
        {
            // Refreshes only the constellation the service reports as loaded. Any value outside
            // the six handled cases is ignored.
            switch (e.Parameter)
            {
                case ConstellationType.GPS:
                    this.GpsAlmanac?.UpdateAlmanacInfo(this.EditedScenario);
                    return;
                case ConstellationType.Glonass:
                    this.GlonassAlmanac?.UpdateAlmanacInfo(this.EditedScenario);
                    return;
                case ConstellationType.BeiDou:
                    this.BeiDouAlmanac?.UpdateAlmanacInfo(this.EditedScenario);
                    return;
                case ConstellationType.Galileo:
                    this.GalileoAlmanac?.UpdateAlmanacInfo(this.EditedScenario);
                    return;
                case ConstellationType.Navic:
                    this.NavicAlmanac?.UpdateAlmanacInfo(this.EditedScenario);
                    return;
                case ConstellationType.SBAS:
                    this.SbasAlmanac?.UpdateAlmanacInfo(this.EditedScenario);
                    return;
            }
        }

        /// <inheritdoc/>
        protected override void RefreshEditedScenario()
        {
            base.RefreshEditedScenario();

            // almanacService is assigned only in the constructor body, after the base constructor
            // has run. If this override is reached before that, the check skips loading instead of
            // dereferencing null.
            if (this.almanacService != null)
            {
                this.LoadAlmanacs();
            }
        }

        /// <inheritdoc/>
        protected override void EditedScenario_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.EditedScenario_PropertyChanged(sender, e);
            // Each listed scenario property can change which almanac applies or what it shows, so
            // all six child view models are refreshed. ConstellationAlmanacMode is matched by its
            // literal name.
            switch (e.PropertyName)
            {
                case nameof(this.EditedScenario.AlmanacProvider):
                case nameof(this.EditedScenario.SimulationTime):
                case "ConstellationAlmanacMode":
                case nameof(this.EditedScenario.Constellations):
                case nameof(this.EditedScenario.Signals):
                    this.UpdateAlmanacInformation();
                    break;
            }
        }

        protected override void RaiseAllOnPropertyChangedUI()
        {
            base.RaiseAllOnPropertyChangedUI();
            // Re-notifies the provider and every constellation property so that bindings re-read
            // them, then refreshes the almanac info they display.
            this.OnPropertyChangedUI(nameof(this.AlmanacProvider));
            this.OnPropertyChangedUI(nameof(this.GpsAlmanac));
            this.OnPropertyChangedUI(nameof(this.GlonassAlmanac));
            this.OnPropertyChangedUI(nameof(this.BeiDouAlmanac));
            this.OnPropertyChangedUI(nameof(this.GalileoAlmanac));
            this.OnPropertyChangedUI(nameof(this.NavicAlmanac));
            this.OnPropertyChangedUI(nameof(this.SbasAlmanac));

            this.UpdateAlmanacInformation();
        }

        protected override void DisposeVM()
        {
            // Mirrors the constructor's subscriptions, so neither the service nor the child view
            // models keep a reference to this view model once it is disposed. The base class is
            // disposed last.
            this.almanacService.PropertyChanged -= this.OnAlmanacServicePropertyChanged;
            this.almanacService.AlmanacLoaded -= this.OnAlmanacLoaded;
            this.gpsAlmanac.PropertyChanged -= this.OnConstellationAlmanacPropertyChanged;
            this.gloAlmanac.PropertyChanged -= this.OnConstellationAlmanacPropertyChanged;
            this.galAlmanac.PropertyChanged -= this.OnConstellationAlmanacPropertyChanged;
            this.bdsAlmanac.PropertyChanged -= this.OnConstellationAlmanacPropertyChanged;
            this.nmaAlmanac.PropertyChanged -= this.OnConstellationAlmanacPropertyChanged;
            this.sbsAlmanac.PropertyChanged -= this.OnConstellationAlmanacPropertyChanged;

            base.DisposeVM();
        }
    }
}
