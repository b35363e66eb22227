/*
 * Holds a scenario's custom motion limits as editable values in display units and converts them
 * back into a kinematics dynamics object. LoadScenario reads the scenario's dynamics through
 * TransportHelper and hands them to LoadDynamics. LoadDynamics sets the read-only and script
 * flags, then converts velocity, accelerations and jerks, and raises a UI change for each property
 * it sets. BuildDynamics passes the current values back through the helper. The revert command
 * reloads the helper's default custom dynamics and keeps the current flags.
 */
using System.Windows.Input;

using GalaSoft.MvvmLight.Command;

using Melmevo.SatGen;

using Core = Melmevo.SatGen.Core;

/// <summary>
/// Dynamics Control for the custom dynamics
/// </summary>
internal class DynamicsViewModel : BaseViewModel
{
    #region Members

    private bool isVisible;
    /// <summary>
    /// True when the scenario's Dynamics selection is anything other than Custom. It also disables
    /// the revert command.
    /// </summary>
    private bool isReadOnly;
    /// <summary>
    /// True when the scenario is in Scripting editor mode. Both longitudinal jerks then mirror
    /// LateralJerk on load and on build.
    /// </summary>
    private bool isScript;

    /// <summary>
    /// Dynamics selection copied from the scenario by LoadScenario. The numeric fields below hold
    /// the custom values whatever this selection is.
    /// </summary>
    private Core.Dynamics dynamics;
    /// <summary>
    /// Holds the result of the helper's metres-per-second to kilometres-per-hour conversion, not
    /// the raw model value.
    /// </summary>
    private double horizontalVelocity;
    /// <summary>
    /// This field and the next three hold accelerations after the helper's conversion to g-force.
    /// </summary>
    private double longitudinalAcceleration;
    private double longitudinalDeceleration;
    private double lateralAcceleration;
    private double verticalAcceleration;
    /// <summary>
    /// This field and the next three hold jerks after the helper's conversion to g-force per
    /// second.
    /// </summary>
    private double longitudinalAccelerationJerk;
    private double longitudinalDecelerationJerk;
    private double lateralJerk;
    private double verticalJerk;
    private readonly ICommand revertCommand;

    #endregion

    #region Constructors

    /// <summary>
    /// Initializes a new instance of the <see cref="DynamicsViewModel"/> class.
    /// </summary>
    /// <param name="scenario">The scenario.</param>
    public DynamicsViewModel(Core.Scenario scenario)
    {
        IsVisible = true;

        // Loads before the revert command is built. Nothing during loading depends on the command.
        LoadScenario(scenario);

        // Whether the command can run depends only on IsReadOnly, which this class changes only by
        // loading.
        revertCommand = new RelayCommand(OnResetToDefault, OnCanReset);
    }

    #endregion

    #region Properties

    public bool IsVisible
    {
        get => isVisible;
        set
        {
            isVisible = value;

            OnPropertyChangedUI(nameof(IsVisible));
        }
    }

    public bool IsReadOnly
    {
        get => isReadOnly;
        private set
        {
            isReadOnly = value;

            OnPropertyChangedUI(nameof(IsReadOnly));
        }
    }

    public bool IsScript
    {
        get => isScript;
        private set
        {
            isScript = value;

            OnPropertyChangedUI(nameof(IsScript));
        }
    }

    /// <summary>
    /// Has a private setter, so it changes only in LoadScenario. LoadDynamics also raises a change
    /// for it without assigning it.
    /// </summary>
    public Core.Dynamics Dynamics
    {
        get => dynamics;
        private set
        {
            dynamics = value;

            OnPropertyChangedUI(nameof(Dynamics));
        }
    }

    public double HorizontalVelocity
    {
        get => horizontalVelocity;
        set
        {
            horizontalVelocity = value;

            OnPropertyChangedUI(nameof(HorizontalVelocity));
        }
    }

    public double LongitudinalAcceleration
    {
        get => longitudinalAcceleration;
        set
        {
            longitudinalAcceleration = value;

            OnPropertyChangedUI(nameof(LongitudinalAcceleration));
        }
    }

    public double LongitudinalDeceleration
    {
        get => longitudinalDeceleration;
        set
        {
            longitudinalDeceleration = value;

            OnPropertyChangedUI(nameof(LongitudinalDeceleration));
        }
    }

    public double LateralAcceleration
    {
        get => lateralAcceleration;
        set
        {
            lateralAcceleration = value;

            OnPropertyChangedUI(nameof(LateralAcceleration));
        }
    }

    public double VerticalAcceleration
    {
        get => verticalAcceleration;
        set
        {
            verticalAcceleration = value;

            OnPropertyChangedUI(nameof(VerticalAcceleration));
        }
    }

    public double LongitudinalAccelerationJerk
    {
        get => longitudinalAccelerationJerk;
        set
        {
            longitudinalAccelerationJerk = value;

            OnPropertyChangedUI(nameof(LongitudinalAccelerationJerk));
        }
    }

    public double LongitudinalDecelerationJerk
    {
        get => longitudinalDecelerationJerk;
        set
        {
            longitudinalDecelerationJerk = value;

            OnPropertyChangedUI(nameof(LongitudinalDecelerationJerk));
        }
    }

    public double LateralJerk
    {
        get => lateralJerk;
        set
        {
            lateralJerk = value;

            OnPropertyChangedUI(nameof(LateralJerk));
        }
    }

    public double VerticalJerk
    {
        get => verticalJerk;
        set
        {
            verticalJerk = value;

            OnPropertyChangedUI(nameof(VerticalJerk));
        }
    }

    public ICommand RevertCommand => revertCommand;

    #endregion

    #region Methods

    /// <summary>
    /// Dynamics is assigned after LoadDynamics. Listeners therefore get a Dynamics change twice:
    /// once with the old selection and once with the new one.
    /// </summary>
    public void LoadScenario(Core.Scenario scenario)
    {
        var customDynamics = Core.TransportHelper.GetDynamics(scenario);

        LoadDynamics(customDynamics, scenario.Dynamics != Core.Dynamics.Custom, scenario.EditorMode == Core.EditorMode.Scripting);

        Dynamics = scenario.Dynamics;
    }

    /// <summary>
    /// Each conversion takes its argument by ref, and a ref argument must be an assignable
    /// variable. So each member is first copied into a local.
    /// </summary>
    public void LoadDynamics(in Melmevo.Kinematics.Dynamics customDynamics, bool readOnly, bool script)
    {
        IsReadOnly = readOnly;
        IsScript = script;

        var metersPerSecondVelocity = customDynamics.HorizontalVelocity;
        HorizontalVelocity = Core.TransportHelper.MetersPerSecondToKilometersPerHour(ref metersPerSecondVelocity);

        var metersPerSecondSquaredLongitudinalAcceleration = customDynamics.LongitudinalAcceleration;
        LongitudinalAcceleration = Core.TransportHelper.MetersPerSecondSquaredToGForce(ref metersPerSecondSquaredLongitudinalAcceleration);

        var metersPerSecondSquaredLongitudinalDeceleration = customDynamics.LongitudinalDeceleration;
        LongitudinalDeceleration = Core.TransportHelper.MetersPerSecondSquaredToGForce(ref metersPerSecondSquaredLongitudinalDeceleration);

        var metersPerSecondSquaredLateralAcceleration = customDynamics.LateralAcceleration;
        LateralAcceleration = Core.TransportHelper.MetersPerSecondSquaredToGForce(ref metersPerSecondSquaredLateralAcceleration);

        var metersPerSecondSquaredVerticalAcceleration = customDynamics.VerticalAcceleration;
        VerticalAcceleration = Core.TransportHelper.MetersPerSecondSquaredToGForce(ref metersPerSecondSquaredVerticalAcceleration);

        var metersPerSecondCubedLateralJerk = customDynamics.LateralJerk;
        // LateralJerk must be set before the two longitudinal jerks below, because in script mode
        // they copy it.
        LateralJerk = Core.TransportHelper.MetersPerSecondCubedToGForcePerSecond(ref metersPerSecondCubedLateralJerk);

        var metersPerSecondCubedVerticalJerk = customDynamics.VerticalJerk;
        VerticalJerk = Core.TransportHelper.MetersPerSecondCubedToGForcePerSecond(ref metersPerSecondCubedVerticalJerk);

        var metersPerSecondCubedLongitudinalAccelerationJerk = customDynamics.LongitudinalAccelerationJerk;
        // In script mode the model's own longitudinal jerk values are read but never used.
        LongitudinalAccelerationJerk = (IsScript) ? LateralJerk : Core.TransportHelper.MetersPerSecondCubedToGForcePerSecond(ref metersPerSecondCubedLongitudinalAccelerationJerk);

        var metersPerSecondCubedLongitudinalDecelerationJerk = customDynamics.LongitudinalDecelerationJerk;
        LongitudinalDecelerationJerk = (IsScript) ? LateralJerk : Core.TransportHelper.MetersPerSecondCubedToGForcePerSecond(ref metersPerSecondCubedLongitudinalDecelerationJerk);

        // Raised after every value has been set, so views bound to Dynamics refresh against the
        // complete set.
        OnPropertyChangedUI(nameof(Dynamics));
    }

    /// <summary>
    /// Arguments go in this order: velocity, four accelerations, the two longitudinal jerks, then
    /// lateral and vertical jerk. In script mode LateralJerk replaces both longitudinal jerks, so
    /// edits to those two properties are lost.
    /// </summary>
    public Melmevo.Kinematics.Dynamics BuildDynamics()
    {
        return Core.TransportHelper.GetDynamics(HorizontalVelocity, LongitudinalAcceleration, LongitudinalDeceleration, LateralAcceleration, VerticalAcceleration, (IsScript) ? LateralJerk : LongitudinalAccelerationJerk, (IsScript) ? LateralJerk : LongitudinalDecelerationJerk, LateralJerk, VerticalJerk);
    }

    /// <summary>
    /// Resets to default.
    /// </summary>
    private void OnResetToDefault()
    {
        // Only the numeric values are reset. The Dynamics selection and both flags stay as they
        // were.
        var dynamics = Core.TransportHelper.GetDefaultCustomDynamics();

        LoadDynamics(dynamics, IsReadOnly, IsScript);
    }

    /// <summary>
    /// Sees whether we can revert view.
    /// </summary>
    /// <returns></returns>
    private bool OnCanReset()
    {
        return IsReadOnly == false;
    }

    #endregion
}
