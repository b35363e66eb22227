using System.Diagnostics;

/// <summary>
/// Implementation of the metrics service to track software usage.
/// </summary>
internal class MetricsService : Melmevo.SatGen.Core.IMetricsService
{
    #region Fields

    /// <summary>
    /// The simulation model identifier
    /// </summary>
    private const string SimulationModelId = "SatGen";

    /// <summary>
    /// The simulation model instance.
    /// </summary>
    private readonly Melmevo.SatGen.Core.SimulationModel model;

    #endregion

    #region Constructors

    /// <summary>
    /// Initializes a new instance of the <see cref="MetricsService"/> class.
    /// </summary>
    /// <param name="model">The simulation model instance.</param>
    public MetricsService(Melmevo.SatGen.Core.SimulationModel model)
    {
        this.model = model;
    }

    #endregion

    #region Methods

    /// <inheritdoc/>
    public void Log()
    {
        string propertyNameBase;

        propertyNameBase = "MapLocation";

        // Each entry is logged as "Name:Value", for example "MapLocation:" followed by the map
        // provider's enum name.
        Melmevo.MapsLibrary.Model.MapProvider mapMode = this.model.EditedMapModel.MapProvider;
        this.LogMetric(propertyNameBase, mapMode.ToString());

        Melmevo.MapsLibrary.Model.RoutingMode[] drivingModes = Enum.GetValues(typeof(Melmevo.MapsLibrary.Model.RoutingMode)).Cast<Melmevo.MapsLibrary.Model.RoutingMode>().ToArray();
        // One DefaultDrivingMode entry is logged per routing mode used by at least one location's
        // inbound route. Locations without an inbound route are skipped.
        for (int i = 0; i < drivingModes.Length; i++)
        {
            if (this.model.EditedScenario.Locations.Any(p => (p.InboundRoute != null) && (p.InboundRoute.RoutingMode == drivingModes[i])))
            {
                this.LogMetric("DefaultDrivingMode", drivingModes[i].ToString());
            }
        }

        this.LogMetric("OutputDevice", this.model.EditedScenario.OutputDevice.ToString());

        this.LogMetric("OutputMode", this.model.EditedScenario.OutputMode.ToString());

        //Log all the selected signals
        Melmevo.Gnss.SignalType[] signalGroups = Enum.GetValues(typeof(Melmevo.Gnss.SignalType)).Cast<Melmevo.Gnss.SignalType>().ToArray();
        // Signal types are flags. For each group except None, one entry is logged per scenario
        // signal containing it, so a group present in three signals is logged three times.
        for (int i = 0; i < signalGroups.Length; i++)
        {
            Melmevo.Gnss.SignalType signalGroup = signalGroups[i];
            if (signalGroup != Melmevo.Gnss.SignalType.None)
            {
                foreach (Melmevo.Gnss.SignalType signalType in this.model.EditedScenario.Signals.Select(p => p.Value))
                {
                    if (signalType.HasFlag(signalGroup))
                    {
                        this.LogMetric("SelectedSignal", signalGroup.ToString());
                    }
                }
            }
        }
    }

    /// <inheritdoc/>
    public void Push()
    {
        // When no usage logger instance exists, nothing is pushed and no error is raised.
        Melmevo.Licensing.SoftwareUsageLogger.Instance?.Push(null, null);
    }

    /// <summary>
    /// Tracks the state of the simulation againt the appliction.
    /// </summary>
    /// <param name="propertyName">Name of the property.</param>
    /// <param name="propertyValue">The property value.</param>
    private void LogMetric(string propertyName, string propertyValue)
    {
        // The file version is read from the executing assembly on every call, with "Unknown" as
        // the fallback. Without a logger instance the metric is dropped.
        Melmevo.Licensing.SoftwareUsageLogger.Instance?.Log(SimulationModelId, $"{propertyName}:{propertyValue}", FileVersionInfo.GetVersionInfo(System.Reflection.Assembly.GetExecutingAssembly().Location)?.FileVersion ?? "Unknown");
    }

    #endregion
}
