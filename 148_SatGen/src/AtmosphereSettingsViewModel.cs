/*
 * Edits a scenario's ionospheric and tropospheric model choices and a table of leap seconds,
 * exposing them as bindable properties and commands for a settings screen. The constructor copies
 * the edited scenario's models and parameters into fields and builds the leap-second table. The
 * ionospheric choice also flows into a KlobucharViewModel that holds the coefficients. The table
 * merges the built-in leap seconds with user-added ones, which are kept separately in
 * customLeapSeconds and merged back into the table after every add or remove. ApplyChanges writes
 * the models back to the scenario and persists the custom leap seconds to application settings.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
using QuaneniaSoftware.Windows.Extensions;
using Melmevo.Geodetics;
using Melmevo.SatGen;
using Melmevo.SatGen.Core;
using Melmevo.Utilities;
using Melmevo.WPF.Utilities;
using ViewModelLocator = Melmevo.SatGen.ViewModelLocator;

internal class AtmosphereSettingsViewModel : ScenarioEditorViewModel
{
    private Melmevo.SatGen.AdvancedSections advancedSection;
    private bool showIonosphericModelEditor;
    private AtmosphericModel ionosphericModel;
    private object[] ionosphericModelParameters;
    private AtmosphericModel troposphericModel;
    /// <summary>
    /// Loaded from the scenario and written back unchanged by Save; nothing in this class edits it.
    /// </summary>
    private object[] troposphericModelParameters;
    private ObservableCollection<LeapSecondViewModel> leapSeconds;
    private LeapSecondViewModel selectedLeapSecond;
    /// <summary>
    /// Holds only the user-added entries and is what Save persists, while leapSeconds is the merged
    /// table for display, rebuilt from the defaults plus these.
    /// </summary>
    private List<LeapSecondViewModel> customLeapSeconds;
    private DateTime newLeapSecondDate;
    private int newLeapSecondValue;
    private readonly List<Melmevo.SatGen.AdvancedSections> availableAdvancedSections;
    private readonly IEnumerable<AtmosphericModel> availableIonosphericModels;
    private readonly IEnumerable<AtmosphericModel> availableTroposphericModels;
    private readonly KlobucharViewModel ionosphericModelViewModel;
    /// <summary>
    /// Earliest date offered for a new leap second, computed once at construction.
    /// </summary>
    private readonly DateTime newLeapSecondDateEarliest;
    private readonly ICommand applyChangesCommand;
    private readonly ICommand addNewLeapSecondCommand;
    private readonly ICommand removeLeapSecondCommand;
    private readonly ICommand helpCommand;

    public AtmosphereSettingsViewModel(SimulationModel simulationModel) : base(simulationModel)
    {
        // Must exist before UpdateAtmosphericModels runs, because the IonosphericModel setter that
        // it triggers calls LoadCoefficients on this object.
        this.ionosphericModelViewModel = new KlobucharViewModel();

        this.UpdateAtmosphericModels();

        this.availableAdvancedSections = new List<AdvancedSections>
                                             {
                                                 AdvancedSections.GoldSatLab,
                                                 AdvancedSections.NationalInstitutes
                                             };

        this.AdvancedSection = this.availableAdvancedSections.First();

        this.availableIonosphericModels = new[] { AtmosphericModel.None, AtmosphericModel.Klobuchar }.ToList();

        this.availableTroposphericModels = new[] { AtmosphericModel.None, AtmosphericModel.Saastamoinen }.ToList();

        // Takes the leap second in effect at the current UTC time and asks for the slot after its
        // date, so new entries start after that one.
        this.newLeapSecondDateEarliest = Melmevo.Geodetics.LeapSeconds.GetNextLeapSecondSlot(Melmevo.Geodetics.LeapSeconds.Default.GetLeapSecond(DateTime.UtcNow).Date);

        this.NewLeapSecondDate = this.MinimumLeapSecondDate;
        // Starts at +1. Because the setter maps zero to the opposite sign, a spinner stepping down
        // from 1 lands on -1.
        this.NewLeapSecondValue = 1;
        this.applyChangesCommand = new RelayCommand(this.ApplyChanges);
        // Add is enabled only while the chosen date is free, and remove only for rows that are not
        // read-only.
        this.addNewLeapSecondCommand = new RelayCommand(this.AddNewLeapSecond, this.CanAddNewLeapSecond);
        this.removeLeapSecondCommand = new RelayCommand(this.RemoveLeapSecond, this.CanRemoveLeapSecond);
        this.helpCommand = new RelayCommand(_ => SerialPortFinder.OpenHelpLink(Help.AtmosphereSettings));
    }

    #region Properties

    public List<Melmevo.SatGen.AdvancedSections> AvailableAdvancedSections
    {
        get
        {
            return this.availableAdvancedSections;
        }
    }

    public Melmevo.SatGen.AdvancedSections AdvancedSection
    {
        get
        {
            return this.advancedSection;
        }

        set
        {
            this.advancedSection = value;
            this.OnPropertyChangedUI(nameof(AdvancedSection));
        }
    }

    public IEnumerable<AtmosphericModel> AvailableIonosphericModels
    {
        get
        {
            return this.availableIonosphericModels;
        }
    }

    public AtmosphericModel IonosphericModel
    {
        get
        {
            return this.ionosphericModel;
        }

        set
        {
            if (value == this.ionosphericModel)
            {
                return;
            }

            this.ionosphericModel = value;
            this.OnPropertyChangedUI(nameof(IonosphericModel));
            // CanEditIonosphericModel depends on the model, so bindings to it are told to refresh
            // as well.
            this.OnPropertyChangedUI(nameof(this.CanEditIonosphericModel));

            // Uses the same condition as CanEditIonosphericModel: the coefficient editor is shown
            // only for DualFrequency when the RF mode is not GpsOnly.
            if (this.ionosphericModel == AtmosphericModel.DualFrequency && ViewModelLocator.AppSettings.RFMode != RFMode.GpsOnly)
            {
                this.ShowIonosphericModelEditor = true;
            }
            else
            {
                this.ShowIonosphericModelEditor = false;
            }

            // Reloads the coefficient editor for the new model, using the parameters last taken
            // from the scenario.
            this.ionosphericModelViewModel.LoadCoefficients(this.ionosphericModel, this.ionosphericModelParameters);
        }
    }

    public bool CanEditIonosphericModel
    {
        get
        {
            return this.IonosphericModel == AtmosphericModel.DualFrequency &&
                   ViewModelLocator.AppSettings.RFMode != RFMode.GpsOnly;
        }
    }

    public bool ShowIonosphericModelEditor
    {
        get
        {
            return this.showIonosphericModelEditor;
        }

        set
        {
            if (value == this.showIonosphericModelEditor)
            {
                return;
            }

            this.showIonosphericModelEditor = value;
            this.OnPropertyChangedUI(nameof(ShowIonosphericModelEditor));
        }
    }

    public IEnumerable<AtmosphericModel> AvailableTroposphericModels
    {
        get
        {
            return this.availableTroposphericModels;
        }
    }

    public AtmosphericModel TroposphericModel
    {
        get
        {
            return this.troposphericModel;
        }

        set
        {
            if (value == this.troposphericModel)
            {
                return;
            }

            this.troposphericModel = value;
            this.OnPropertyChangedUI(nameof(TroposphericModel));
        }
    }

    public KlobucharViewModel IonosphericModelViewModel
    {
        get
        {
            return this.ionosphericModelViewModel;
        }
    }

    public ObservableCollection<LeapSecondViewModel> LeapSeconds
    {
        get
        {
            return this.leapSeconds;
        }
    }

    public LeapSecondViewModel SelectedLeapSecond
    {
        get
        {
            return this.selectedLeapSecond;
        }

        set
        {
            if (value == this.selectedLeapSecond)
            {
                return;
            }

            this.selectedLeapSecond = value;
            this.OnPropertyChangedUI(nameof(SelectedLeapSecond));
        }
    }

    public DateTime MinimumLeapSecondDate
    {
        get
        {
            return this.newLeapSecondDateEarliest;
        }
    }

    public DateTime NewLeapSecondDate
    {
        get
        {
            return this.newLeapSecondDate;
        }

        set
        {
            if (value == this.newLeapSecondDate)
            {
                return;
            }

            this.newLeapSecondDate = value;
            this.OnPropertyChangedUI(nameof(NewLeapSecondDate));
        }
    }

    public int NewLeapSecondValue
    {
        get
        {
            return this.newLeapSecondValue;
        }

        set
        {
            if (value == this.newLeapSecondValue)
            {
                return;
            }

            // Zero is skipped by flipping the sign of the current value. From 1, an entry of 0
            // becomes -1, and from -1 it becomes 1. Once the constructor has set 1, this setter
            // never stores 0.
            if (value == 0)
            {
                value = this.newLeapSecondValue * -1;
            }

            this.newLeapSecondValue = value;
            this.OnPropertyChangedUI(nameof(NewLeapSecondValue));
        }
    }

    public ICommand ApplyChangesCommand
    {
        get
        {
            return this.applyChangesCommand;
        }
    }
    
    public ICommand AddNewLeapSecondCommand
    {
        get
        {
            return this.addNewLeapSecondCommand;
        }
    }

    public ICommand RemoveLeapSecondCommand
    {
        get
        {
            return this.removeLeapSecondCommand;
        }
    }

    public ICommand HelpCommand
    {
        get { return this.helpCommand; }
    }

    #endregion

    private void UpdateAtmosphericModels()
    {
        // Ionospheric
        this.IonosphericModel = this.EditedScenario.IonosphericModel;
        this.ionosphericModelParameters = this.EditedScenario.IonosphericModelParameters;
        // The setter's own LoadCoefficients ran before the parameters field was assigned, so this
        // call reloads the editor with the scenario's parameters.
        this.ionosphericModelViewModel.LoadCoefficients(this.IonosphericModel, this.ionosphericModelParameters);

        // Tropospheric
        this.TroposphericModel = this.EditedScenario.TroposphericModel;
        this.troposphericModelParameters = this.EditedScenario.TroposphericModelParameters;

        // Creates the collection that GenerateLeapSecondsTable clears and refills. That method
        // would fail if the collection were still null.
        this.leapSeconds = new ObservableCollection<LeapSecondViewModel>(Melmevo.Geodetics.LeapSeconds.Default.List.Select(a => new LeapSecondViewModel(a, false)));
        // User entries come from application settings, not from the scenario.
        this.customLeapSeconds = ViewModelLocator.Settings.CustomLeapSeconds.Select(a => new LeapSecondViewModel(a, true)).ToList();
        this.GenerateLeapSecondsTable();
    }

    private void Save()
    {
        // Ionospheric
        AtmosphericModel model;
        object[] parameters;
        // The ionospheric model and its parameters are read back from the coefficient editor
        // rather than from the IonosphericModel property.
        this.ionosphericModelViewModel.SaveCoefficients(out model, out parameters);
        this.EditedScenario.IonosphericModel = model;
        this.EditedScenario.IonosphericModelParameters = parameters;

        // Tropospheric
        this.EditedScenario.TroposphericModel = this.TroposphericModel;
        this.EditedScenario.TroposphericModelParameters = this.troposphericModelParameters;

        // Leap seconds
        ViewModelLocator.Settings.CustomLeapSeconds = this.customLeapSeconds.Select(a => a.ToLeapSecond()).ToList();
        // Custom leap seconds live in application settings, separate from the scenario, and are
        // saved to disk at once.
        ViewModelLocator.Settings.Save();
    }
    
    private void GenerateLeapSecondsTable()
    {
        // Clearing and refilling keeps the same collection instance that LeapSeconds exposes.
        this.leapSeconds.Clear();
        this.leapSeconds.AddRange(Melmevo.Geodetics.LeapSeconds.Default.List.Select(a => new LeapSecondViewModel(a, false)));
        
        // Custom entries continue the count from the highest built-in total, each adding its own
        // value. If the built-in maximum is 18, customs in date order of +1, +1 and -1 get 19, 20,
        // 19. Max throws if the default list is empty.
        int total = this.leapSeconds.Max(a => a.Total);
        // Custom entries are renumbered in date order on every rebuild, so whatever Total they
        // held before is overwritten here.
        foreach (LeapSecondViewModel viewModel in this.customLeapSeconds.OrderBy(a => a.Date))
        {
            total += viewModel.Value;
            viewModel.Total = total;
            this.leapSeconds.Add(viewModel);
        }
    }

    private bool CanAddNewLeapSecond(object param)
    {
        // A date already in the table or among the custom entries blocks adding. The comparison is
        // exact DateTime equality, so the time of day counts too.
        return this.LeapSeconds.All(a => a.Date != this.NewLeapSecondDate) && this.customLeapSeconds.All(a => a.Date != this.NewLeapSecondDate);
    }

    private void AddNewLeapSecond(object param)
    {
        // The Total passed here is provisional. The rebuild below recomputes every custom total in
        // date order.
        this.customLeapSeconds.Add(new LeapSecondViewModel(this.NewLeapSecondDate, this.LeapSeconds.Max(a => a.Total), this.NewLeapSecondValue, true));
        this.GenerateLeapSecondsTable();
    }

    private bool CanRemoveLeapSecond(object param)
    {
        // The command parameter is the row to remove; null or any other type disables the command.
        LeapSecondViewModel leapSecond = param as LeapSecondViewModel;
        if (leapSecond != null)
        {
            return leapSecond.ReadOnly == false;
        }
        
        return false;
    }

    private void RemoveLeapSecond(object param)
    {
        // The rebuild renumbers later custom entries. With customs of +1, +1 and -1 after a
        // built-in maximum of 18, removing the first leaves totals of 19 and 18.
        this.customLeapSeconds.Remove((LeapSecondViewModel)param);
        this.GenerateLeapSecondsTable();
    }

    private void ApplyChanges(object param)
    {
        // Applying only writes values out; the fields and the table are not reloaded from the
        // scenario afterwards.
        this.Save();
    }
}
