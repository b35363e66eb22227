using Melmevo.Gnss;
using Melmevo.Utilities;

/// <summary>
/// View model of almanac settings.
/// </summary>
internal partial class AlmanacViewModel : Melmevo.SatGen.BaseViewModel
{
    #region Fields
    private readonly Melmevo.SatGen.Core.AlmanacService almanacService;

    /// <summary>
    /// The display name.
    /// </summary>
    private string displayName;

    /// <summary>
    /// The almanac mode.
    /// </summary>
    private Melmevo.Gnss.AlmanacMode almanacMode;

    /// <summary>
    /// The available almanac paths.
    /// </summary>
    private IEnumerable<string> availableAlmanacPaths;

    /// <summary>
    /// The almanac path.
    /// </summary>
    private string almanacPath;

    /// <summary>
    /// The raw almanac string.
    /// </summary>
    private string rawAlmanac;

    /// <summary>
    /// Whether we are loading a new almanac.
    /// </summary>
    private bool isLoadingAlmanac;

    /// <summary>
    /// Whether there is an error in the almanac selection.
    /// </summary>
    private bool hasError;

    /// <summary>
    /// The time of the last auto update.
    /// </summary>
    private DateTime autoUpdateTime;

    /// <summary>
    /// The constellation type.
    /// </summary>
    private readonly ConstellationType constellationType;

    #endregion

    #region Constructors

    /// <summary>
    /// Initializes a new instance of the <see cref="AlmanacViewModel"/> class.
    /// </summary>
    /// <param name="constellationType">The constellation type.</param>
    /// <param name="scenario">The scenario instance.</param>
    /// <param name="almanacService">The almanac service.</param>
    public AlmanacViewModel(ConstellationType constellationType, Melmevo.SatGen.Core.Scenario scenario, Melmevo.SatGen.Core.AlmanacService almanacService)
    {
        // The service and constellation type are assigned before OnScenarioDeserialised runs, so
        // both are already set when it is called.
        this.almanacService = almanacService;
        this.constellationType = constellationType;
        this.OnScenarioDeserialised(scenario);
    }

    #endregion

    #region Properties

    /// <summary>
    /// Gets the name of the constellation.
    /// </summary>
    public ConstellationType ConstellationType => this.constellationType;

    /// <summary>
    /// Gets the display name.
    /// </summary>
    public string? DisplayName
    {
        get
        {
            return this.displayName;
        }

        set
        {
            // Setting an equal value raises no notification. Changes are queued on the UI thread,
            // so setters may be called from any thread, and bindings update later.
            if (this.displayName == value)
            {
                return;
            }

            this.displayName = value;
            this.OnPropertyChangedUI(nameof(this.DisplayName), InvokeMode.QueueOnUIThread);
        }
    }

    /// <summary>
    /// Gets or sets the almanac mode.
    /// </summary>
    public Melmevo.Gnss.AlmanacMode AlmanacMode
    {
        get
        {
            return this.almanacMode;
        }

        set
        {
            if (this.almanacMode == value)
            {
                return;
            }

            this.almanacMode = value;
            this.OnPropertyChangedUI(nameof(this.AlmanacMode), InvokeMode.QueueOnUIThread);
        }
    }

    /// <summary>
    /// Gets or sets the almanac paths.
    /// </summary>
    public IEnumerable<string> AvailableAlmanacPaths
    {
        get
        {
            return this.availableAlmanacPaths;
        }

        set
        {
            // This is a reference comparison. A new sequence with the same paths still notifies,
            // while changing the same collection in place does not.
            if (this.availableAlmanacPaths == value)
            {
                return;
            }

            this.availableAlmanacPaths = value;
            this.OnPropertyChangedUI(nameof(this.AvailableAlmanacPaths), InvokeMode.QueueOnUIThread);
        }
    }

    /// <summary>
    /// Gets or sets the almanac path.
    /// </summary>
    public string? AlmanacPath
    {
        get
        {
            return this.almanacPath;
        }

        set
        {
            // String equality compares by value, so assigning an identical path held in a
            // different instance raises no notification.
            if (this.almanacPath == value)
            {
                return;
            }

            this.almanacPath = value;
            this.OnPropertyChangedUI(nameof(this.AlmanacPath), InvokeMode.QueueOnUIThread);
        }
    }

    /// <summary>
    /// Gets or sets the raw almanac.
    /// </summary>
    public string? RawAlmanac
    {
        get
        {
            return this.rawAlmanac;
        }

        set
        {
            // Comparison is by string value, so reloading identical almanac text leaves bindings
            // untouched.
            if (this.rawAlmanac == value)
            {
                return;
            }

            this.rawAlmanac = value;
            this.OnPropertyChangedUI(nameof(this.RawAlmanac), InvokeMode.QueueOnUIThread);
        }
    }

    /// <summary>
    /// Gets or sets a value indicating whether we are loading an almanac.
    /// </summary>
    public bool IsLoadingAlmanac
    {
        get
        {
            return this.isLoadingAlmanac;
        }

        set
        {
            if (this.isLoadingAlmanac == value)
            {
                return;
            }

            this.isLoadingAlmanac = value;
            this.OnPropertyChangedUI(nameof(this.IsLoadingAlmanac), InvokeMode.QueueOnUIThread);
        }
    }

    /// <summary>
    /// Gets or sets a value indicating whether there is an error.
    /// </summary>
    public bool HasError
    {
        get
        {
            return this.hasError;
        }

        set
        {
            if (this.hasError == value)
            {
                return;
            }

            this.hasError = value;
            this.OnPropertyChangedUI(nameof(this.HasError), InvokeMode.QueueOnUIThread);
        }
    }

    /// <summary>
    /// Gets or sets the auto update time.
    /// </summary>
    public DateTime AutoUpdateTime
    {
        get
        {
            return this.autoUpdateTime;
        }

        set
        {
            // DateTime equality compares ticks only, so values differing only in Kind count as
            // equal and raise no notification.
            if (this.autoUpdateTime == value)
            {
                return;
            }

            this.autoUpdateTime = value;
            this.OnPropertyChangedUI(nameof(this.AutoUpdateTime), InvokeMode.QueueOnUIThread);
        }
    }

    #endregion

    #region Methods

    /// <inheritdoc/>
    public override string ToString()
    {
        return this.displayName;
    }

    #endregion
}
