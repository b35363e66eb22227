/*
 * Backs a vehicle picker: it loads a CAN package database, lists manufacturers, models and signals
 * filtered by signal type, and reports the user's choice over the messenger. Control flows from
 * DatabaseFilename or a reload message into LoadDatabaseCommandExecute, which fills Manufacturers.
 * Setting SelectedManufacturer rebuilds FilteredModels, and setting SelectedModel rebuilds
 * WrappedSignals. The user's checked signals live in userSelectedSignalList, matched by signal
 * path, so checks survive model switches and are reapplied each time WrappedSignals is rebuilt.
 * The Receive handlers let other view models query signals, drive the selection, repopulate it or
 * clear it.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using Microsoft.Win32;
using Melmevo.CanPackage;
using Melmevo.DataSource;
using Melmevo.DataSource.CanFd;
using Melmevo.WPF.Controls.CAN.Extensions;
using Melmevo.WPF.Controls.CAN.Messages;
using Melmevo.WPF.Controls.CAN.Properties;
using Resources = Melmevo.WPF.Controls.CAN.Properties.Resources;

namespace Melmevo.WPF.Controls.CAN.Controls.VehicleDatabase;
using Signal = Melmevo.CanPackage.Signal;

public partial class VehiclePickerViewModel : ObservableRecipient,
    IRecipient<QueryVehicleDbVersionMessage>,
    IRecipient<ReloadVehicleDbMessage>,
    IRecipient<QueryVehicleDbSignalMessage>,
    IRecipient<SelectionRequestMessage>,
    IRecipient<SignalSelectionMessage>,
    IRecipient<ResetMessage>,
    IRecipient<PopulateMessage>
{
    /// <summary>
    /// Only affects DataBaseLocation, which is read while databaseFilenameBackingField is still
    /// empty; once a filename has been computed or set, changing this has no effect on it.
    /// </summary>
    public bool UseUnencryptedDataBase { get; set; } = false;
    private string databaseFilenameBackingField;
    private string vehicleDatabaseVersionBackingField = DataSource.Resources.Unknown;
    private string startsWithFilterBackingField;
    private string endsWithFilterBackingField;
    private string containsFilterBackingField;

    /// <summary>
    /// Has no default value, yet BuildSignalCollection calls Any and Contains on it, so it must be
    /// assigned before a model is selected.
    /// </summary>
    private List<MultiplexorType> multiplexorTypesFilterBackingField;
    private bool hideNonMatchingSignalsBackingField;

    private RelayCommand loadDatabaseCommandBackingField;
    private RelayCommand selectCommandBackingField;
    private RelayCommand cancelCommandBackingField;
    private RelayCommand<RoutedEventArgs> displayEnlargedImageCommandBackingField;
    private double minimumWidthBackingField = 300;

    private Manufacturer selectedManufacturerBackingField;
    private Model selectedModelBackingField;

    private ObservableCollection<Manufacturer> manufacturersBackingField;
    private ObservableCollection<PathedCanSignalWrapper> wrappedSignalsBackingField;
    private CanSignalWrapper selectedItemBackingField;
    private bool showButtonsBackingField;
    private bool autoSelectSignalsMatchingFilterBackingField;
    private bool showVehicleDatabaseVersionBackingField = true;
    /// <summary>
    /// True only while a PopulateMessage is applied, so checkbox events raised by SetSelection are
    /// not treated as user clicks.
    /// </summary>
    private bool repopulatingSelectionFlag;

    /// <summary>
    /// Stays null until a package loads; LoadDatabaseCommandCanExecute requires it to be null, so
    /// an instance loads a package at most once.
    /// </summary>
    private PackageData packageData;
    /// <summary>
    /// Signals of the current model with MultiplexorType.None, rebuilt only when Mux is in
    /// MultiplexorTypesFilter; checking a Mux signal sends selection messages for these.
    /// </summary>
    private IEnumerable<CanSignalWrapper> wrappedMultiplexors;
    /// <summary>
    /// Signals the user has checked. It outlives each rebuild of WrappedSignals, which are fresh
    /// wrapper objects, so entries are compared by signal path rather than by reference.
    /// </summary>
    private readonly List<PathedCanSignalWrapper> userSelectedSignalList = [];

    /// <summary>
    /// RegisterAll subscribes this instance to every message type it implements IRecipient for.
    /// </summary>
    public VehiclePickerViewModel() => WeakReferenceMessenger.Default.RegisterAll(this);

    public static string VehicleEcuDatabase2Location => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Melmevo", "Vehicle Ecu Database2");
    private static string UnencryptedVehicleEcuDatabaseLocation => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Melmevo", "Vehicle Ecu Database5");
        
    public RelayCommand LoadDatabaseCommand => loadDatabaseCommandBackingField ??= new RelayCommand(LoadDatabaseCommandExecute, LoadDatabaseCommandCanExecute);
    public RelayCommand SelectCommand => selectCommandBackingField ??= new RelayCommand(SelectCommandExecute, SelectCommandCanExecute);
    public RelayCommand CancelCommand => cancelCommandBackingField ??= new RelayCommand(CancelCommandExecute, CancelCommandCanExecute);
    /// <summary>
    /// Unlike the other commands, this returns a new RelayCommand on every read instead of caching
    /// one.
    /// </summary>
    public RelayCommand<RoutedEventArgs> SignalCheckedCommand => new(SignalCheckedCommandExecute, SignalCheckedCommandCanExecute);
    public RelayCommand<RoutedEventArgs> DisplayEnlargedImageCommand => displayEnlargedImageCommandBackingField ??= new RelayCommand<RoutedEventArgs>(DisplayEnlargedImageExecute);

    public double MinimumWidth
    {
        get => minimumWidthBackingField;
        set => SetProperty(ref minimumWidthBackingField, value);
    }

    public bool ShowButtons
    {
        get => showButtonsBackingField;
        set => SetProperty(ref showButtonsBackingField, value);
    }

    public bool ShowVehicleDatabaseVersion
    {
        get => showVehicleDatabaseVersionBackingField;
        set => SetProperty(ref showVehicleDatabaseVersionBackingField, value);
    }

    public bool AutoSelectSignalsMatchingFilter
    {
        get => autoSelectSignalsMatchingFilterBackingField;
        set => SetProperty(ref autoSelectSignalsMatchingFilterBackingField, value);
    }

    public bool HideNonMatchingSignals
    {
        get => hideNonMatchingSignalsBackingField;
        set => SetProperty(ref hideNonMatchingSignalsBackingField, value);
    }

    public string VehicleDatabaseVersion
    {
        get => vehicleDatabaseVersionBackingField;
        private set => SetProperty(ref vehicleDatabaseVersionBackingField, value);
    }

    public ObservableCollection<PathedCanSignalWrapper> WrappedSignals
    {
        // Created lazily so bindings and the loops over it never see null.
        get => wrappedSignalsBackingField ??= [];
        set => SetProperty(ref wrappedSignalsBackingField, value);
    }

    public ObservableCollection<Manufacturer> Manufacturers
    {
        get => manufacturersBackingField ??= [];
        private set => SetProperty(ref manufacturersBackingField, value);
    }
     
    public ObservableCollection<Model> FilteredModels { get; set; }

    public CanSignalWrapper SelectedItem
    {
        get => selectedItemBackingField;
        set => SetProperty(ref selectedItemBackingField, value);
    }

    public string StartsWithFilter
    {
        get => startsWithFilterBackingField;
        set => SetProperty(ref startsWithFilterBackingField, value);
    }

    public string ContainsFilter
    {
        get => containsFilterBackingField;
        set => SetProperty(ref containsFilterBackingField, value);
    }

    public string EndsWithFilter
    {
        get => endsWithFilterBackingField;
        set => SetProperty(ref endsWithFilterBackingField, value);
    }

    public List<MultiplexorType> MultiplexorTypesFilter
    {
        get => multiplexorTypesFilterBackingField;
        set => SetProperty(ref multiplexorTypesFilterBackingField, value);
    }

    public Manufacturer SelectedManufacturer
    {
        get => selectedManufacturerBackingField ?? null;
        set
        {
            // The models are rebuilt and announced even when the value is unchanged;
            // FilteredModels is a plain auto-property, so the explicit OnPropertyChanged is what
            // refreshes the view.
            SetProperty(ref selectedManufacturerBackingField, value);
            BuildModelCollection();
            OnPropertyChanged(nameof(FilteredModels));
        }
    }

    public Model SelectedModel
    {
        get => selectedModelBackingField ?? null;
        set
        {
            // SelectCommand is refreshed because its CanExecute depends only on SelectedModel
            // being non-null.
            SetProperty(ref selectedModelBackingField, value);
            BuildSignalCollection();
            SelectCommand.NotifyCanExecuteChanged();
        }
    }

    public string DatabaseFilename
    {
        get
        {
            // Reading the property fixes the default path under DataBaseLocation the first time it
            // is empty.
            if (string.IsNullOrEmpty(databaseFilenameBackingField))
            {
                databaseFilenameBackingField = Path.Combine(DataBaseLocation, "package.ENC.CAN");
            }

            return databaseFilenameBackingField;
        }
        set
        {
            // The value is lower-cased before storing. A load starts only if the stored value
            // changed and the command can run: the file exists and nothing is loaded yet, so after
            // one package has loaded a new filename does not load again here.
            if (SetProperty(ref databaseFilenameBackingField, value.ToLowerInvariant()) && LoadDatabaseCommand.CanExecute(null))
            {
                LoadDatabaseCommand.Execute(null);
            }
        }
    }

    private string DataBaseLocation => UseUnencryptedDataBase ? UnencryptedVehicleEcuDatabaseLocation : VehicleEcuDatabase2Location;

    private bool LoadDatabaseCommandCanExecute() => !string.IsNullOrEmpty(DatabaseFilename) && File.Exists(DatabaseFilename) && packageData == null;

    private void LoadDatabaseCommandExecute()
    {
        packageData = CANPackage.Load(DatabaseFilename);
        // For example, a FileFormatVersion whose integer value is 3 and a Version of 12 give the
        // localized prefix followed by "3.12".
        VehicleDatabaseVersion = $"{Resources.VehicleDbVersion} {(int)packageData.FileFormatVersion}.{packageData.Version}";
        // Keeps only manufacturers with a model that has at least one signal passing
        // SatisfiesSignalFilter; the filters are evaluated here, so later filter changes do not
        // re-filter Manufacturers.
        Manufacturers = new ObservableCollection<Manufacturer>(packageData.Manufacturers.Where(m => m.Models.Any(o => o.Signals.Any(SatisfiesSignalFilter))));
    }

    private bool SelectCommandCanExecute() => SelectedModel != null;

    /// <summary>
    /// Sends the chosen manufacturer and model with the Signal of every checked wrapper in the
    /// current list.
    /// </summary>
    private void SelectCommandExecute() => Messenger.Send(VehiclePickerMessage.Create(SelectedManufacturer, SelectedModel,
        WrappedSignals.Where(s => s.IsSelected).Select(s => s.Signal).ToList()));

    private bool CancelCommandCanExecute() => true;
    /// <summary>
    /// Cancelling is reported as a VehiclePickerMessage with all three values null.
    /// </summary>
    private void CancelCommandExecute() => Messenger.Send(VehiclePickerMessage.Create(null, null, null));

    private void DisplayEnlargedImageExecute(RoutedEventArgs routedEventArgs)
    {
        if (routedEventArgs.Source is not Image image)
        {
            return;
        }

        // The image's DataContext is its entry in Images, and ImageURLs is indexed in parallel, so
        // the same index picks its URL.
        var indexOfImage = SelectedModel.Images.IndexOf((string) image.DataContext);
        var urlFromIndex = SelectedModel.ImageURLs[indexOfImage];

        // The default handler for https links is found through the current user's UserChoice
        // ProgId, then that ProgId's shell open command.
        var userChoiceKey = Registry.CurrentUser.OpenSubKey(@"SOFTWARE\Microsoft\Windows\Shell\Associations\UrlAssociations\https\UserChoice");

        if (userChoiceKey == null)
        {
            return;
        }

        //Get default browser progID
        var progId = userChoiceKey.GetValue(@"ProgId");

        if (progId == null)
        {
            return;
        }

        //Open progID shell command exe location
        var openCmd = Registry.ClassesRoot.OpenSubKey($@"{progId}\shell\open\command")?.GetValue(null)?.ToString().Replace("\"", "");

        if (openCmd == null)
        {
            return;
        }

        // The command usually carries arguments after the executable; for example "C:\b\b.exe --x
        // %1", after quotes are removed, is cut to "C:\b\b.exe" so the URL can be passed as the
        // only argument.
        if (!openCmd.EndsWith(".exe", StringComparison.InvariantCultureIgnoreCase))
        {
            openCmd = openCmd.Substring(0, openCmd.IndexOf(".exe", StringComparison.InvariantCultureIgnoreCase) + 4);
        }

        var processStartInfo = new ProcessStartInfo(openCmd, urlFromIndex);

        Process.Start(processStartInfo);
    }

    /// <summary>
    /// Matches on signal.Type, not Name, with case-sensitive comparisons. The non-empty filters are
    /// ORed, and when all three are empty every signal passes. For example, with StartsWith "Eng"
    /// and EndsWith "Rpm", "EngineTemp" passes through the first test and "WheelRpm" through the
    /// third.
    /// </summary>
    private bool SatisfiesSignalFilter(Signal signal) =>
        !string.IsNullOrEmpty(StartsWithFilter) && signal.Type.StartsWith(StartsWithFilter) ||
        (!string.IsNullOrEmpty(ContainsFilter) && signal.Type.Contains(ContainsFilter)) ||
        (!string.IsNullOrEmpty(EndsWithFilter) && signal.Type.EndsWith(EndsWithFilter)) ||
        string.IsNullOrEmpty(StartsWithFilter) && string.IsNullOrEmpty(ContainsFilter) && string.IsNullOrEmpty(EndsWithFilter);

    /// <summary>
    /// Lists the manufacturer's models that have at least one passing signal, or an empty list when
    /// no manufacturer is selected.
    /// </summary>
    private void BuildModelCollection() => FilteredModels = SelectedManufacturer != null
        ? new ObservableCollection<Model>(SelectedManufacturer.Models.Where(m => m.Signals.Any(SatisfiesSignalFilter)))
        : new ObservableCollection<Model>();

    private void BuildSignalCollection()
    {
        // && binds tighter than ||, so a signal is kept when MultiplexorTypesFilter is empty, and
        // then HideNonMatchingSignals is ignored. Otherwise its MultiplexorType must be in the
        // filter and, with hiding on, its type must pass the text filter. With
        // AutoSelectSignalsMatchingFilter, the initial check state comes from the text filter;
        // otherwise it comes from userSelectedSignalList.
        WrappedSignals = SelectedModel != null
            ? new ObservableCollection<PathedCanSignalWrapper>(SelectedModel.Signals.Where(s =>
                    !MultiplexorTypesFilter.Any() ||
                    MultiplexorTypesFilter.Contains(s.MultiplexorType) &&
                    (!HideNonMatchingSignals || SatisfiesSignalFilter(s)))
                .Select(s =>
                    AutoSelectSignalsMatchingFilter
                        ? CreateWrapper(s, SelectedManufacturer.Name, SelectedModel.Name, SatisfiesSignalFilter(s))
                        : CreateWrapper(s, SelectedManufacturer.Name, SelectedModel.Name)))
            : new ObservableCollection<PathedCanSignalWrapper>();

        // Set selection now WrappedSignals has been populated.
        SetSelection();

        // When Mux is not in the filter, wrappedMultiplexors keeps whatever the previous model
        // left in it.
        if (MultiplexorTypesFilter.Contains(MultiplexorType.Mux))
        {
            wrappedMultiplexors = SelectedModel != null
                ? new List<CanSignalWrapper>(SelectedModel.Signals
                    .Where(s => s.MultiplexorType == MultiplexorType.None)
                    .Select(s => CreateWrapper(s, SelectedManufacturer.Name, SelectedModel.Name)))
                : new List<CanSignalWrapper>();
        }
    }

    /// <summary>
    /// Takes the check state of the first user-list entry with an equal SignalPath, and false when
    /// none matches.
    /// </summary>
    private PathedCanSignalWrapper CreateWrapper(Signal signal, string manufacturerName, string modelName)
    {
        PathedCanSignalWrapper wrappedSignal = PathedCanSignalWrapper.Create(signal.ToFdFullSignal(), CanSourceTypes.VehicleDb,
            manufacturerName, modelName, signal.Name);
        wrappedSignal.IsSelected = userSelectedSignalList.FirstOrDefault(s => s.SignalPath == wrappedSignal.SignalPath)?.IsSelected ?? false;
        return wrappedSignal;
    }

    /// <summary>
    /// Used for auto-selection: the caller's flag wins and userSelectedSignalList is not consulted.
    /// </summary>
    private PathedCanSignalWrapper CreateWrapper(Signal signal, string manufacturerName, string modelName, bool isSelected)
    {
        PathedCanSignalWrapper wrappedSignal = PathedCanSignalWrapper.Create(signal.ToFdFullSignal(), CanSourceTypes.VehicleDb,
            manufacturerName, modelName, signal.Name);
        wrappedSignal.IsSelected = isSelected;
        return wrappedSignal;
    }

    /// <summary>
    /// Unchecks the visible wrappers the user had chosen but leaves userSelectedSignalList intact,
    /// so the next SetSelection or model rebuild checks them again.
    /// </summary>
    private void ResetSelection()
    {
        foreach (var wrappedSignal in WrappedSignals)
        {
            if (userSelectedSignalList.Any(s => s.SignalPathMatches(wrappedSignal)))
            {
                wrappedSignal.IsSelected = false;
            }
        }
    }
    
    /// <summary>
    /// Only ever sets true; wrappers already checked but absent from the list stay checked.
    /// </summary>
    private void SetSelection()
    {
        foreach (var wrappedSignal in WrappedSignals)
        {
            if (userSelectedSignalList.Any(s => s.SignalPathMatches(wrappedSignal)))
            {
                wrappedSignal.IsSelected = true;
            }
        }
    }

    private bool SignalCheckedCommandCanExecute(object parameter) => true;

    private void SignalCheckedCommandExecute(RoutedEventArgs routedEventArgs)
    {
        // Ignores events from anything but a checkbox bound to a wrapper, and all events while a
        // PopulateMessage is being applied.
        if (routedEventArgs.Source is CheckBox {DataContext: PathedCanSignalWrapper wrappedSignal} && !repopulatingSelectionFlag)
        {
            if (!wrappedSignal.IsSelected)
            {
                userSelectedSignalList.RemoveAll(s => s.SignalPathMatches(wrappedSignal));
            }
            else
            {
                // The wrapper is recorded before other recipients are asked; if they refuse, only
                // the checkbox is unchecked below.
                userSelectedSignalList.Add(wrappedSignal);
            }

            SignalSelectionMessage selectionMessage = SignalSelectionMessage.Create(wrappedSignal);
            selectionMessage.SetSignalPath(wrappedSignal.SignalPath);
            // A recipient may leave SignalSelected false to refuse the signal, which unchecks the
            // checkbox.
            WeakReferenceMessenger.Default.Send(selectionMessage);
            if (!selectionMessage.SignalSelected)
            {
                ((CheckBox)routedEventArgs.Source).IsChecked = false;
            }
            else if (wrappedSignal.Signal.MultiplexorType == MultiplexorType.Mux)
            {
                // Whether any Mux signal is still checked decides the target state of the
                // non-multiplexed signals; a message is sent for each one whose IsSelected differs
                // from it.
                bool select = WrappedSignals.Any(x => x.IsSelected && x.Signal.MultiplexorType == MultiplexorType.Mux);
                var selectedList = new List<CanSignalWrapper>();
                if (wrappedMultiplexors != null)
                {
                    foreach (var item in wrappedMultiplexors)
                    {
                        if (item.IsSelected != select)
                        {
                            SignalSelectionMessage muxSelectionMessage = SignalSelectionMessage.Create(item);
                            WeakReferenceMessenger.Default.Send(muxSelectionMessage);
                            if (muxSelectionMessage.SignalSelected)
                            {
                                selectedList.Add(item);
                            }
                            else
                            {
                                // Bail out
                                foreach (var checkedItem in selectedList)
                                {
                                    checkedItem.IsSelected = false;
                                }

                                wrappedSignal.IsSelected = false;
                                ((CheckBox)routedEventArgs.Source).IsChecked = false;
                                break;
                            }
                        }
                    }
                }
            }
        }
    }
    
    /// <summary>
    /// Reloads only when no package is loaded and the file exists.
    /// </summary>
    public void Receive(ReloadVehicleDbMessage message)
    {
        if (LoadDatabaseCommandCanExecute())
        {
            LoadDatabaseCommandExecute();
        }
    }

    public void Receive(ResetMessage message)
    {
        ResetSelection();
    }

    public void Receive(PopulateMessage message)
    {
        // The list is taken from the message property named "VehicleDb"; if that property can't be
        // read, the message is ignored.
        var (success, signalValue) = message.GetProperty<List<PathedCanSignalWrapper>>("VehicleDb");
    
        if (!success)
        {
            return;
        }
    
        // Replaces the user's selection wholesale and marks those wrappers checked while checkbox
        // events are suppressed.
        repopulatingSelectionFlag = true;
        userSelectedSignalList.Clear();
        userSelectedSignalList.AddRange(signalValue);
        SetSelection();
        repopulatingSelectionFlag = false;
    }

    public void Receive(QueryVehicleDbSignalMessage message)
    {
        // Loads the database on demand so a query can be answered before the picker has been
        // shown.
        if (packageData == null && LoadDatabaseCommandCanExecute())
        {
            LoadDatabaseCommand.Execute(null);
        }
        
        // Gives up only when a name is missing and the message also carries no Data.
        if ((string.IsNullOrEmpty(message.ManufacturerName) || string.IsNullOrEmpty(message.ModelName) || string.IsNullOrEmpty(message.SignalName)) &&
            (message.Data == null || message.Data.Length == 0))
        {
            return;
        }

        // Lookups are case-insensitive and go through Manufacturers, so a manufacturer excluded by
        // the filters at load time is never found; the signal is matched by Type against
        // SignalName.
        var manufacturer = Manufacturers.FirstOrDefault(m => string.Equals(m.Name, message.ManufacturerName, StringComparison.InvariantCultureIgnoreCase));
        var model = manufacturer?.Models.FirstOrDefault(m => string.Equals(m.Name, message.ModelName, StringComparison.InvariantCultureIgnoreCase));
        var signal = model?.Signals.FirstOrDefault(s => string.Equals(s.Type, message.SignalName, StringComparison.InvariantCultureIgnoreCase));

        if (signal == default)
        {
            return;
        }

        // Replies with the signal and a display path such as the localized database name, then "
        // -> Make -> Model".
        message.Reply(new (signal, $"{DataSource.Resources.VehicleDatabase} -> {manufacturer.Name} -> {model.Name}"));
    }

    public void Receive(SelectionRequestMessage message)
    {
        if(message.Value.SignalSource != CanSourceTypes.VehicleDb)
        {
            return;
        }
        
        // The path holds the manufacturer name at index 0 and the model name at index 1.
        var (success, signalPath) = message.GetSignalPath();

        if (!success)
        {
            return;
        }

        // Assigning through the properties rebuilds FilteredModels and WrappedSignals before the
        // next lookup.
        SelectedManufacturer = Manufacturers.FirstOrDefault(m => string.Equals(m.Name, signalPath[0], StringComparison.InvariantCultureIgnoreCase));
        if (SelectedManufacturer is null)
        {
            return;
        }
        
        SelectedModel = SelectedManufacturer.Models.FirstOrDefault(m => string.Equals(m.Name, signalPath[1], StringComparison.InvariantCultureIgnoreCase));
        if (SelectedModel is null)
        {
            return;
        }

        // Unlike SetSelection, this also clears wrappers not in the user list, so the check marks
        // exactly match it.
        foreach (var signal in WrappedSignals)
        {
            if (userSelectedSignalList.Any(s => s.SignalPathMatches(signal)))
            {
                signal.IsSelected = true;
                continue;
            }

            signal.IsSelected = false;
        }

        SelectedItem = WrappedSignals.FirstOrDefault(s => s.SignalPathMatches(signalPath));
    }

    public void Receive(SignalSelectionMessage message)
    {
        // Custom signals never belong to this picker's list.
        var (customSignal, _) = message.GetCustomSignal();
        
        if (customSignal)
        {
            return;
        }

        var (signalContainsOrigin, origin) = message.GetOrigin();
        var (signalPathFound, signalPath) = message.GetSignalPath();
        var (wheel, _) = message.GetWheel();
        
        // A message carrying the wheel property skips the origin check; any other message must
        // come from SelectedSignalViewModel for a VehicleDb signal.
        if (!wheel)
        {
            if (!signalContainsOrigin)
            {
                return;
            }

            if (!string.Equals(origin, nameof(SelectedSignalViewModel)) || message.Value.SignalSource != CanSourceTypes.VehicleDb)
            {
                return;
            }
        }

        // Without a signal path, an empty path is matched instead.
        var signalPathValue = signalPathFound ? signalPath : [];

        // The entry is dropped even when the message selects the signal, so afterwards only the
        // visible wrapper, if present, records the new state.
        userSelectedSignalList.RemoveAll(s => s.SignalPathMatches(signalPathValue));
        if (WrappedSignals.FirstOrDefault(s => s.SignalPathMatches(signalPathValue)) is { } signalWrapper)
        {
            signalWrapper.IsSelected = message.Value.IsSelected;
        }
    }
}
