/*
 * Backs an editor for orbital trajectory parameters and writes the edited values into a scenario.
 * The constructor seeds its fields from the orbital parameters of an earlier import when there are
 * any, and otherwise from defaults built from the scenario, with display units taken from
 * settings. Property setters clamp input, convert between degrees and radians and raise UI change
 * notifications. Three update helpers keep paired forms in step: epoch as a date or as year plus
 * fractional day, semi-major axis or revolutions per day, and node longitude at epoch or at J2000.
 * SaveToScenario stores unit choices in settings and hands a fresh parameter set to the import
 * view model.
 */
using Melmevo.Geodetics;
using Melmevo.SatGen.Core;
using Melmevo.Utilities;
using Melmevo.WPF.Utilities;
using System;
using System.Linq;
using System.Windows.Input;

namespace Melmevo.SatGen;

/// <summary>
/// Every angle field holds degrees; the public angle properties return radians only when their unit
/// flag is off, so flipping a flag changes what is shown but not what is stored.
/// </summary>
public class OrbitalTrajectoryViewModel : BaseViewModel
{
    private bool canSetSimulationTime;
    private DateTime simulationTime;
    private TimeSpan simulationLength;
    private bool advancedMode;
    private double height;
    private double inclination;
    private bool inclinationIsDegrees;
    private DateTime epoch;
    private int epochYear;
    private double epochFractionalDay;
    private OrbitalTrajectoryEpochMode epochMode;
    private double eccentricity;
    private double semiMajorAxis;
    private double revolutionsPerDay;
    private OrbitalTrajectoryMetricMode metricMode;
    private double longitudeOfAscendingNodeEpoch;
    private double longitudeOfAscendingNodeJ2000;
    private bool longitudeOfAscendingNodeIsDegrees;
    private OrbitalTrajectoryLongitudeOfAscendingNodeMode longitudeOfAscendingNodeMode;
    private double argumentOfPerigee;
    private bool argumentOfPerigeeIsDegrees;
    private double meanAnomaly;
    private bool meanAnomalyIsDegrees;
    private bool generateTrajectoryOnClose;
    private readonly ICommand generateTrajectoryOnCloseCommand;
    private readonly ICommand helpCommand;

    /// <summary>
    /// Order matters here. The epoch has to be set before the node longitudes are converted,
    /// because updateLongitudeOfAscendingNodeModes reads Epoch for that conversion. All seeding
    /// passes onPropertyChanged: false, so no notifications fire while the object is still being
    /// built.
    /// </summary>
    public OrbitalTrajectoryViewModel(Scenario scenario)
    {
        // This goes through the property setter, so it raises a notification. The simulation start
        // time can be edited only when the scenario's output mode is not Trajectory.
        CanSetSimulationTime = scenario.OutputMode != OutputMode.Trajectory;
        simulationTime = scenario.SimulationTime;
        simulationLength = scenario.SimulationLength;
        OrbitalTrajectoryParameters _parameters;
        // Reopening after an orbital import shows that import's values and its advanced-mode
        // choice; otherwise advanced mode comes from settings.
        if (scenario.ImportedTrajectoryData?.AdditionalParameters is OrbitalTrajectoryParameters orbitalTrajectoryParameters)
        {
            _parameters = orbitalTrajectoryParameters;
            advancedMode = _parameters.AdvancedMode;
        }
        else
        {
            _parameters = new OrbitalTrajectoryParameters(scenario);
            advancedMode = ViewModelLocator.Settings.OrbitalTrajectoryAdvancedMode;
        }
        epochMode = _parameters.EpochMode;
        metricMode = _parameters.MetricMode;
        longitudeOfAscendingNodeMode = _parameters.LongitudeOfAscendingNodeMode;
        height = _parameters.Height;
        inclination = _parameters.Inclination;
        // Only the form named by the stored mode is fed in; the helper clamps it and derives the
        // other form from it. For a mode not listed in either case, the epoch fields keep their
        // defaults.
        switch (epochMode)
        {
            case OrbitalTrajectoryEpochMode.DateTime:
                updateEpochModes(_parameters.Epoch, onPropertyChanged: false);
                break;
            case OrbitalTrajectoryEpochMode.Fractional:
                updateEpochModes(epochYearDay: (_parameters.EpochYear, _parameters.EpochFractionalDay), onPropertyChanged: false);
                break;
        }
        eccentricity = _parameters.Eccentricity;
        // As with the epoch, the stored metric mode decides which value is clamped, and the other
        // is computed from it.
        switch (metricMode)
        {
            case OrbitalTrajectoryMetricMode.SemiMajorAxis:
                updateTrajectoryMetricModes(semiMajorAxis: _parameters.SemiMajorAxis, onPropertyChanged: false);
                break;
            case OrbitalTrajectoryMetricMode.RevolutionsPerDay:
                updateTrajectoryMetricModes(revolutionsPerDay: _parameters.RevolutionsPerDay, onPropertyChanged: false);
                break;
        }
        // The unit flag can be set before or after the value, because the field holds degrees
        // either way and the flag only affects the getter.
        inclinationIsDegrees = ViewModelLocator.Settings.OrbitalTrajectoryInclinationIsDegrees;
        inclination = _parameters.Inclination;
        // The stored node longitudes are in degrees: they are read as such, and the unit from
        // settings is taken after them.
        longitudeOfAscendingNodeIsDegrees = true;
        switch (longitudeOfAscendingNodeMode)
        {
            case OrbitalTrajectoryLongitudeOfAscendingNodeMode.Epoch:
                updateLongitudeOfAscendingNodeModes(longitudeOfAscendingNodeEpoch: _parameters.LongitudeOfAscendingNodeEpoch, onPropertyChanged: false);
                break;
            case OrbitalTrajectoryLongitudeOfAscendingNodeMode.J2000:
                updateLongitudeOfAscendingNodeModes(longitudeOfAscendingNodeJ2000: _parameters.LongitudeOfAscendingNodeJ2000, onPropertyChanged: false);
                break;
        }
        // The display unit from settings applies only now that both node longitudes have been
        // stored in degrees.
        longitudeOfAscendingNodeIsDegrees = ViewModelLocator.Settings.OrbitalTrajectoryLongitudeOfAscendingNodeIsDegrees;
        argumentOfPerigeeIsDegrees = ViewModelLocator.Settings.OrbitalTrajectoryArgumentOfPerigeeIsDegrees;
        argumentOfPerigee = _parameters.ArgumentOfPerigee;
        meanAnomalyIsDegrees = ViewModelLocator.Settings.OrbitalTrajectoryMeanAnomalyIsDegrees;
        meanAnomaly = _parameters.MeanAnomaly;
        generateTrajectoryOnCloseCommand = new RelayCommand(setGenerateTrajectoryOnClose);
        // The help command ignores its parameter and opens the help topic for generating orbital
        // trajectories.
        helpCommand = new RelayCommand(_ => SerialPortFinder.OpenHelpLink(Help.GnssSimWorkbench_Graphics_generating_orbital_trajectories));
    }
    /// <summary>
    /// Used to automatically run the trajectory generation process upon closing.
    /// </summary>
    public bool GenerateTrajectoryOnClose
    {
        get => generateTrajectoryOnClose;
        private set => generateTrajectoryOnClose = value;
    }
    public bool CanSetSimulationTime
    {
        get => canSetSimulationTime;
        set
        {
            canSetSimulationTime = value;
            OnPropertyChangedUI(nameof(CanSetSimulationTime));
        }
    }
    public DateTime SimulationTime
    {
        get => simulationTime;
        set
        {
            simulationTime = value;
            OnPropertyChangedUI(nameof(SimulationTime));
        }
    }
    public TimeSpan SimulationLength
    {
        get => simulationLength;
        set
        {
            // Duration makes negative input positive, so -30 minutes becomes 30 minutes. Zero is
            // replaced by one second, so the stored length is never zero. The constructor writes
            // the field directly and skips this check.
            simulationLength = value.Duration();
            if (simulationLength == TimeSpan.Zero)
            {
                simulationLength = TimeSpan.FromSeconds(1);
            }
            OnPropertyChangedUI(nameof(SimulationLength));
        }
    }
    public bool AdvancedMode
    {
        get => advancedMode;
        set
        {
            advancedMode = value;
            OnPropertyChangedUI(nameof(AdvancedMode));
            // OrbitalPeriod is notified because advanced mode switches the period from a
            // height-only calculation to one using the full element set.
            OnPropertyChangedUI(nameof(OrbitalPeriod));
        }
    }
    public double Height
    {
        get => height;
        set
        {
            // The clamped range is 0 to 384e6. OrbitalPeriod multiplies Height by 1000 before
            // computing the period.
            height = Math.Clamp(value, 0d, 384e6);
            OnPropertyChangedUI(nameof(Height));
            OnPropertyChangedUI(nameof(OrbitalPeriod));
        }
    }
    public double Inclination
    {
        get => InclinationIsDegrees ? inclination : inclination.ToRadians();
        set
        {
            // Radian input is converted to degrees before clamping to 1–360. For example, π
            // radians is stored as 180, and 0 degrees is raised to 1.
            inclination = Math.Clamp(InclinationIsDegrees ? value : value.ToDegrees(), 1d, 360d);
            OnPropertyChangedUI(nameof(Inclination));
            OnPropertyChangedUI(nameof(OrbitalPeriod));
        }
    }
    public bool InclinationIsDegrees
    {
        get => inclinationIsDegrees;
        set
        {
            inclinationIsDegrees = value;
            // Only Inclination is re-notified, since the stored degrees stay the same and just the
            // displayed unit changes.
            OnPropertyChangedUI(nameof(Inclination));
            OnPropertyChangedUI(nameof(InclinationIsDegrees));
        }
    }
    public DateTime Epoch
    {
        get => epoch;
        // Setting the date goes through updateEpochModes, which recomputes year and fractional day
        // and re-derives the J2000 node longitude.
        set => updateEpochModes(epoch: value);
    }
    public int EpochYear
    {
        get => epochYear;
        // A new year is paired with the current fractional day, and a new day with the current
        // year, so the two edits stay independent.
        set => updateEpochModes(epochYearDay: (value, EpochFractionalDay));
    }
    public double EpochFractionalDay
    {
        get => epochFractionalDay;
        set => updateEpochModes(epochYearDay: (EpochYear, value));
    }
    /// <summary>
    /// These bounds are used both to clamp the date and, through their Year values, to clamp the
    /// year in fractional mode.
    /// </summary>
    public DateTime EpochMinimum => new(1980, 1, 1);
    public DateTime EpochMaximum => new(2080, 1, 1);
    public OrbitalTrajectoryEpochMode[] AvailableEpochModes => Enum.GetValues<OrbitalTrajectoryEpochMode>().ToArray();
    public OrbitalTrajectoryEpochMode EpochMode
    {
        get => epochMode;
        set
        {
            // This only changes which representation the editor uses. No conversion is needed
            // because the update helpers keep both forms current.
            epochMode = value;
            OnPropertyChangedUI(nameof(EpochMode));
        }
    }
    public double Eccentricity
    {
        get => eccentricity;
        set
        {
            // Eccentricity is held to the 0–0.99 range.
            eccentricity = Math.Clamp(value, 0d, 0.99);
            OnPropertyChangedUI(nameof(Eccentricity));
            OnPropertyChangedUI(nameof(OrbitalPeriod));
        }
    }
    public double SemiMajorAxis
    {
        get => semiMajorAxis;
        // Both setters route through updateTrajectoryMetricModes, so editing one value recomputes
        // the other.
        set => updateTrajectoryMetricModes(semiMajorAxis: value);
    }
    public double RevolutionsPerDay
    {
        get => revolutionsPerDay;
        set => updateTrajectoryMetricModes(revolutionsPerDay: value);
    }
    public OrbitalTrajectoryMetricMode[] AvailableMetricModes => Enum.GetValues<OrbitalTrajectoryMetricMode>().ToArray();
    public OrbitalTrajectoryMetricMode MetricMode
    {
        get => metricMode;
        set
        {
            metricMode = value;
            OnPropertyChangedUI(nameof(MetricMode));
        }
    }
    public double LongitudeOfAscendingNodeEpoch
    {
        // The getters convert the stored degrees to radians when the unit flag is off. The setters
        // pass raw input to the helper, which reads it in the current unit.
        get => LongitudeOfAscendingNodeIsDegrees ? longitudeOfAscendingNodeEpoch : longitudeOfAscendingNodeEpoch.ToRadians();
        set => updateLongitudeOfAscendingNodeModes(longitudeOfAscendingNodeEpoch: value);
    }
    public double LongitudeOfAscendingNodeJ2000
    {
        get => LongitudeOfAscendingNodeIsDegrees ? longitudeOfAscendingNodeJ2000 : longitudeOfAscendingNodeJ2000.ToRadians();
        set => updateLongitudeOfAscendingNodeModes(longitudeOfAscendingNodeJ2000: value);
    }
    public bool LongitudeOfAscendingNodeIsDegrees
    {
        get => longitudeOfAscendingNodeIsDegrees;
        set
        {
            // Both node longitudes are re-notified because each getter depends on this flag.
            longitudeOfAscendingNodeIsDegrees = value;
            OnPropertyChangedUI(nameof(LongitudeOfAscendingNodeEpoch));
            OnPropertyChangedUI(nameof(LongitudeOfAscendingNodeJ2000));
            OnPropertyChangedUI(nameof(LongitudeOfAscendingNodeIsDegrees));
        }
    }
    public OrbitalTrajectoryLongitudeOfAscendingNodeMode[] AvailableLongitudeOfAscendingNodeModes => Enum.GetValues<OrbitalTrajectoryLongitudeOfAscendingNodeMode>().ToArray();
    public OrbitalTrajectoryLongitudeOfAscendingNodeMode LongitudeOfAscendingNodeMode
    {
        get => longitudeOfAscendingNodeMode;
        set
        {
            longitudeOfAscendingNodeMode = value;
            OnPropertyChangedUI(nameof(LongitudeOfAscendingNodeMode));
        }
    }
    public double ArgumentOfPerigee
    {
        get => ArgumentOfPerigeeIsDegrees ? argumentOfPerigee : argumentOfPerigee.ToRadians();
        set
        {
            // Input in the current unit is converted to degrees and clamped to 0–360; for example,
            // 7 radians becomes about 401 degrees, which is then clamped to 360.
            argumentOfPerigee = Math.Clamp(ArgumentOfPerigeeIsDegrees ? value : value.ToDegrees(), 0, 360);
            OnPropertyChangedUI(nameof(ArgumentOfPerigee));
            OnPropertyChangedUI(nameof(ArgumentOfPerigeeIsDegrees));
        }
    }
    public bool ArgumentOfPerigeeIsDegrees
    {
        get => argumentOfPerigeeIsDegrees;
        set
        {
            argumentOfPerigeeIsDegrees = value;
            OnPropertyChangedUI(nameof(ArgumentOfPerigee));
            OnPropertyChangedUI(nameof(ArgumentOfPerigeeIsDegrees));
        }
    }
    public double MeanAnomaly
    {
        get => MeanAnomalyIsDegrees ? meanAnomaly : meanAnomaly.ToRadians();
        set
        {
            // The clamping is the same as for ArgumentOfPerigee: degrees, held to 0–360.
            meanAnomaly = Math.Clamp(MeanAnomalyIsDegrees ? value : value.ToDegrees(), 0, 360);
            OnPropertyChangedUI(nameof(MeanAnomaly));
            OnPropertyChangedUI(nameof(MeanAnomalyIsDegrees));
        }
    }
    public bool MeanAnomalyIsDegrees
    {
        get => meanAnomalyIsDegrees;
        set
        {
            meanAnomalyIsDegrees = value;
            OnPropertyChangedUI(nameof(MeanAnomaly));
            OnPropertyChangedUI(nameof(MeanAnomalyIsDegrees));
        }
    }
    /// <summary>
    /// In simple mode the period depends only on height, which is scaled by 1000 into a local
    /// variable; because that local is passed by ref, the call cannot change the Height field. In
    /// advanced mode the period comes from the Keplerian elements of a freshly built parameter set.
    /// For example, 5400.7 s has a TotalMinutes of 90.01, giving "90mins 0s".
    /// </summary>
    public string OrbitalPeriod
    {
        get
        {
            double period;
            if (!AdvancedMode)
            {
                double h = Height * 1000;
                period = OrbitalMechanics.GetOrbitalPeriod(ref h, null);
            }
            else
            {
                period = OrbitalMechanics.GetOrbitalPeriod(getParameters().GetKeplerianElements(), null);
            }
            var span = TimeSpan.FromSeconds(period);
            return $"{(int)span.TotalMinutes}mins {span.Seconds}s";
        }
    }
    public ICommand GenerateTrajectoryOnCloseCommand => generateTrajectoryOnCloseCommand;
    public ICommand HelpCommand => helpCommand;
    /// <summary>
    /// Settings are saved before the scenario is touched. The simulation time is copied only when
    /// it is editable, while the length is always copied and TrueHorizon is always set. The result
    /// is whatever the import of the built parameters returns.
    /// </summary>
    internal bool SaveToScenario(Scenario scenario, ImportViewModel importViewModel)
    {
        ViewModelLocator.Settings.OrbitalTrajectoryAdvancedMode = AdvancedMode;
        ViewModelLocator.Settings.OrbitalTrajectoryInclinationIsDegrees = InclinationIsDegrees;
        ViewModelLocator.Settings.OrbitalTrajectoryLongitudeOfAscendingNodeIsDegrees = LongitudeOfAscendingNodeIsDegrees;
        ViewModelLocator.Settings.OrbitalTrajectoryArgumentOfPerigeeIsDegrees = ArgumentOfPerigeeIsDegrees;
        ViewModelLocator.Settings.OrbitalTrajectoryMeanAnomalyIsDegrees = MeanAnomalyIsDegrees;
        ViewModelLocator.Settings.Save();
        if (CanSetSimulationTime)
        {
            scenario.SimulationTime = SimulationTime;
        }
        scenario.SimulationLength = SimulationLength;
        scenario.TrueHorizon = true;
        return importViewModel.ImportOrbitalTrajectory(getParameters());
    }
    /// <summary>
    /// This passes the raw degree fields for the angles rather than the unit-dependent properties,
    /// so the parameters receive degrees whatever the display unit is.
    /// </summary>
    private OrbitalTrajectoryParameters getParameters() => new(AdvancedMode, Height, inclination, Epoch, EpochYear, EpochFractionalDay, EpochMode, Eccentricity, SemiMajorAxis, RevolutionsPerDay, MetricMode, longitudeOfAscendingNodeEpoch, longitudeOfAscendingNodeJ2000, LongitudeOfAscendingNodeMode, argumentOfPerigee, meanAnomaly);
    /// <summary>
    /// Either a date or a year and day pair is given. Whichever one is given is clamped and used to
    /// derive the other.
    /// </summary>
    private void updateEpochModes(DateTime? epoch = null, (int Year, double FractionalDay)? epochYearDay = null, bool onPropertyChanged = true)
    {
        var epochMin = EpochMinimum;
        var epochMax = EpochMaximum;
        int epochMinYear = epochMin.Year;
        int epochMaxYear = epochMax.Year;
        if (epoch is DateTime dt)
        {
            this.epoch = dt;
            // These two comparisons bound the date between EpochMinimum and EpochMaximum.
            this.epoch = this.epoch > epochMin ? this.epoch : epochMin;
            this.epoch = this.epoch < epochMax ? this.epoch : epochMax;
            (this.epochYear, this.epochFractionalDay) = OrbitalTrajectoryParameters.ConvertToEpochFractionalMode(GnssTime.FromUtc(this.epoch));
        }
        else if (epochYearDay is var yearDay && yearDay.HasValue)
        {
            // The year is clamped to 1980–2080 and the day to 1–366. The epoch is January 1 of
            // that year plus day − 1 days, reckoned in GNSS time. For example, year 2024 and day
            // 32.5 adds 31.5 days, which is about midday on 1 February.
            epochYear = Math.Clamp(yearDay.Value.Year, epochMinYear, epochMaxYear);
            epochFractionalDay = Math.Clamp(yearDay.Value.FractionalDay, 1, 366);
            GnssTime gnssTime = GnssTime.FromUtc(new(epochYear, 1, 1)) + GnssTimeSpan.FromDays(epochFractionalDay - 1);
            this.epoch = gnssTime.UtcTime();
        }
        // A changed epoch changes the Epoch-to-J2000 conversion, so the epoch-relative longitude,
        // read in its display unit, is fed back to re-derive the J2000 value. The constructor
        // skips this and converts the node itself afterwards.
        if (onPropertyChanged)
        {
            OnPropertyChangedUI(nameof(Epoch));
            OnPropertyChangedUI(nameof(EpochYear));
            OnPropertyChangedUI(nameof(EpochFractionalDay));
            OnPropertyChangedUI(nameof(LongitudeOfAscendingNodeEpoch));
            updateLongitudeOfAscendingNodeModes(longitudeOfAscendingNodeEpoch: LongitudeOfAscendingNodeEpoch);
        }
    }
    /// <summary>
    /// Semi-major axis is clamped to 6.7e6–42e6 and revolutions per day to 0.1–3.1. The derived
    /// value is clamped as well, so near the edges the pair can differ from an exact conversion.
    /// </summary>
    private void updateTrajectoryMetricModes(double? semiMajorAxis = null, double? revolutionsPerDay = null, bool onPropertyChanged = true)
    {
        if (semiMajorAxis is double sma)
        {
            this.semiMajorAxis = Math.Clamp(sma, 6.7e6, 42e6);
            this.revolutionsPerDay = OrbitalTrajectoryParameters.ConvertToMetricMode(this.semiMajorAxis, OrbitalTrajectoryMetricMode.SemiMajorAxis, OrbitalTrajectoryMetricMode.RevolutionsPerDay);
            this.revolutionsPerDay = Math.Clamp(this.revolutionsPerDay, 0.1, 3.1);
        }
        else if (revolutionsPerDay is double rpd)
        {
            this.revolutionsPerDay = Math.Clamp(rpd, 0.1, 3.1);
            this.semiMajorAxis = OrbitalTrajectoryParameters.ConvertToMetricMode(this.revolutionsPerDay, OrbitalTrajectoryMetricMode.RevolutionsPerDay, OrbitalTrajectoryMetricMode.SemiMajorAxis);
            this.semiMajorAxis = Math.Clamp(this.semiMajorAxis, 6.7e6, 42e6);
        }
        if (onPropertyChanged)
        {
            OnPropertyChangedUI(nameof(SemiMajorAxis));
            OnPropertyChangedUI(nameof(RevolutionsPerDay));
            OnPropertyChangedUI(nameof(OrbitalPeriod));
        }
    }
    /// <summary>
    /// The conversion uses the current Epoch, so the epoch must already be set. Input is read in
    /// the display unit, clamped to 0–360 degrees, converted to radians for the conversion, and the
    /// result is stored back in degrees. The derived longitude is not clamped.
    /// </summary>
    private void updateLongitudeOfAscendingNodeModes(double? longitudeOfAscendingNodeEpoch = null, double? longitudeOfAscendingNodeJ2000 = null, bool onPropertyChanged = true)
    {
        var gnssTime = GnssTime.FromUtc(Epoch);
        if (longitudeOfAscendingNodeEpoch is double lon)
        {
            this.longitudeOfAscendingNodeEpoch = Math.Clamp(LongitudeOfAscendingNodeIsDegrees ? lon : lon.ToDegrees(), 0, 360);
            double longJ2000 = OrbitalTrajectoryParameters.ConvertToLongitudeOfAscendingNodeMode(this.longitudeOfAscendingNodeEpoch.ToRadians(), OrbitalTrajectoryLongitudeOfAscendingNodeMode.Epoch, OrbitalTrajectoryLongitudeOfAscendingNodeMode.J2000, gnssTime);
            this.longitudeOfAscendingNodeJ2000 = longJ2000.ToDegrees();
        }
        else if (longitudeOfAscendingNodeJ2000 is double lonJ2000)
        {
            this.longitudeOfAscendingNodeJ2000 = Math.Clamp(LongitudeOfAscendingNodeIsDegrees ? lonJ2000 : lonJ2000.ToDegrees(), 0, 360);
            double longAtEpoch = OrbitalTrajectoryParameters.ConvertToLongitudeOfAscendingNodeMode(this.longitudeOfAscendingNodeJ2000.ToRadians(), OrbitalTrajectoryLongitudeOfAscendingNodeMode.J2000, OrbitalTrajectoryLongitudeOfAscendingNodeMode.Epoch, gnssTime);
            this.longitudeOfAscendingNodeEpoch = longAtEpoch.ToDegrees();
        }
        if (onPropertyChanged)
        {
            OnPropertyChangedUI(nameof(LongitudeOfAscendingNodeEpoch));
            OnPropertyChangedUI(nameof(LongitudeOfAscendingNodeJ2000));
            OnPropertyChangedUI(nameof(OrbitalPeriod));
        }
    }
    /// <summary>
    /// The command parameter is ignored. Once set, the flag stays true for the life of this view
    /// model.
    /// </summary>
    private void setGenerateTrajectoryOnClose(object _) => GenerateTrajectoryOnClose = true;
}
