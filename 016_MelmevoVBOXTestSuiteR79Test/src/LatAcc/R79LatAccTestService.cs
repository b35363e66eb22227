/*
 * Defines the R79 lateral acceleration test as a few small types. An empty service class takes all
 * of its behaviour from the shared R79 base, with the generic arguments choosing its view model,
 * result and line-result types. A condition class looks up gates by key in the settings and builds
 * the start, end and reset conditions from their split conditions. A line-result type exposes
 * per-line values as ordered, localized result columns. A session-data type holds track, weather,
 * vehicle, engine, driver and tyre details, and raises a change notification only when a value
 * actually changes.
 */
using System;
using System.Linq;
using System.Windows.Input;

using Melmevo.DataSource;
using Melmevo.Core;
using Melmevo.VBOXTestSuite.PluginBase.Properties;
using Melmevo.Utilities;
using Melmevo.Windows.Presentation;
using Melmevo.TestConditions;
using System.Collections.ObjectModel;
using Melmevo.VBOXTestSuite.PluginBase2;
using Melmevo.VBOXTestSuite.PluginBase.MultipleRunsTest;
using SettingsBase = Melmevo.VBOXTestSuite.PluginBase.Settings.SettingsBase;
using SessionDataBase = Melmevo.VBOXTestSuite.PluginBase.SessionDataBase;
using SessionDataAttribute = Melmevo.VBOXTestSuite.PluginBase.SessionDataAttribute;

namespace Melmevo.VBOXTestSuite.R79Test.LatAcc
{
  /// <summary>
  /// Has no members of its own, so every behaviour comes from R79TestServiceBase; changing the
  /// generic arguments changes which view model, run result and line result the base works with.
  /// </summary>
  public class R79LatAccTestService : R79TestServiceBase<R79LatAccTestViewModel, R79LatAccTestResult, R79LatAccLineResult>
  {
  }

  /// <summary>
  /// Supplies the trigger conditions for a run; the gate-based properties return null when their
  /// gate is missing from MySettings.Gates, and all other hooks return null outright.
  /// </summary>
  public class R79LatAccCondition : TestConditionBase<R79LatAccSettings, R79LatAccSessionData>
  {
    public R79LatAccCondition(R79LatAccSettings settings, SessionDataBase sessionData)
      : base(settings, sessionData)
    {
    }

    protected override Condition StartCondition
    {
      get
      {
        // The key match is an exact, case-sensitive ordinal comparison, and FirstOrDefault picks
        // the first gate if more than one has the key "StartGate".
        var startGate = MySettings.Gates.FirstOrDefault(g => string.Equals(g.Key, "StartGate"));
        // Without a start gate there is no start condition at all, rather than one built only from
        // the speed test.
        if (startGate == null)
          return null;
        // A run starts only when the start gate's split condition and the speed test both
        // evaluate true; dropping the channel test lets every gate crossing start a run.
        return new AndCondition(new Collection<IEvaluatesToBoolean>
        {
          new OrCondition(new Collection<IEvaluatesToBoolean> {startGate.SplitCondition}),
          new TestCondition(new MelmevoChannel(String.Empty, 0, VBoxChannel.Speed), TriggerCondition.GreaterThanOrEqual, 2, true),
        });
      }
    }

    protected override Condition EndCondition
    {
      get
      {
        // Uses the same lookup as the start gate, but with the key "FinishGate"; a missing finish
        // gate yields a null end condition.
        var finishGate = MySettings.Gates.FirstOrDefault(g => string.Equals(g.Key, "FinishGate"));
        if (finishGate == null)
          return null;
        // The end condition is only the finish gate's split condition; unlike the start condition,
        // it has no speed term.
        return new OrCondition(new Collection<IEvaluatesToBoolean> { finishGate.SplitCondition });
      }
    }

    /// <summary>
    /// No pre-start or pre-end stages are defined, so runs are framed only by the start, end and
    /// reset conditions.
    /// </summary>
    protected override Condition PreEndCondition => null;

    protected override Condition PreStartCondition => null;

    /// <summary>
    /// Reset uses the start gate crossing without the speed test, so crossing the start line
    /// can reset even when the start condition would not fire.
    /// </summary>
    protected override Condition ResetCondition
    {
      get
      {
        var startGate = MySettings.Gates.FirstOrDefault(g => string.Equals(g.Key, "StartGate"));
        if (startGate == null)
          return null;
        // Wrapping a single OrCondition in an AndCondition evaluates the same as the split
        // condition alone. It keeps the start condition's structure with the speed term removed.
        return new AndCondition(new Collection<IEvaluatesToBoolean>
        {
          new OrCondition(new Collection<IEvaluatesToBoolean> {startGate.SplitCondition}),
        });
      }
    }

    /// <summary>
    /// Neither the samples inside a run nor its end sample are given a validation condition here.
    /// </summary>
    protected override Condition TestRegionSamplesValidationCondition => null;
    protected override Condition TestEndSampleValidationCondition => null;
  }

  /// <summary>
  /// Each property forwards a value the base class already holds. ResultColumn numbers 1 to 6 fix
  /// the column order, and the description keys select localized headers. The three between-line
  /// columns are nullable because the base deltas they forward are nullable.
  /// </summary>
  public class R79LatAccLineResult : TestRunLineResultBase
  {
    /// <summary>
    /// Gets the time at line.
    /// </summary>
    [ResultColumn(1)]
    [LocalizableDescription("Time", typeof(Resources))]
    public TimeAlwaysInSeconds Time => TimeAtLine;

    /// <summary>
    /// Gets the speed at line.
    /// </summary>
    [ResultColumn(2)]
    [LocalizableDescription("Speed", typeof(Resources))]
    public SpeedKilometresPerHour Speed => SpeedAtLine;

    /// <summary>
    /// Gets the distance at line.
    /// </summary>
    [ResultColumn(3)]
    [LocalizableDescription("Distance", typeof(Resources))]
    public DistanceMetres Distance => DistanceAtLine;

    /// <summary>
    /// Gets the time delta.
    /// </summary>
    [ResultColumn(4)]
    [LocalizableDescription("TimeBetweenLines", typeof(Resources))]
    public TimeAlwaysInSeconds? TimeBetweenLines => TimeDelta;

    /// <summary>
    /// Gets the speed delta.
    /// </summary>
    [ResultColumn(5)]
    [LocalizableDescription("SpeedBetweenLines", typeof(Resources))]
    public SpeedKilometresPerHour? SpeedBetweenLines => SpeedDelta;

    /// <summary>
    /// Gets the distance delta.
    /// </summary>
    [ResultColumn(6)]
    [LocalizableDescription("DistanceBetweenLines", typeof(Resources))]
    public DistanceMetres? DistanceBetweenLines => DistanceDelta;
  }

  /// <summary>
  /// Every property follows one pattern: compare the new value with the stored one, return early if
  /// they match, otherwise store it and call OnPropertyChanged. Assigning an equal value therefore
  /// raises no notification.
  /// </summary>
  public class R79LatAccSessionData : SessionDataBase
  {
    /// <summary>
    /// Backing fields for the properties below; declaration order here differs from property order,
    /// and neither affects the other.
    /// </summary>
    private string testTrack;
    private string testFacility;
    private string comments;
    private string weather;
    private double temperature;
    private double trackTemperature;
    private double humidity;
    /// <summary>
    /// WindSpeed starts at 5, while every other numeric field starts at 0 and every string field
    /// starts as null.
    /// </summary>
    private double windSpeed = 5;
    private string vehicleModel;
    private double power;
    private double kerbMass;
    private string driverName;
    private string frontTyreMake;
    private string rearTyreMake;
    private string frontTyreDimensions;
    private string rearTyreDimensions;
    private string frontTyreModel;
    private string rearTyreModel;
    private double frontTyrePressure;
    private double rearTyrePressure;
    private string frontWheelDimensions;
    private string rearWheelDimensions;
    private string vehicleNumber;
    private string engineModel;
    private string engineNumber;
    
    #region Public Properties

    /// <summary>
    /// Every property in this class carries SessionData(false).
    /// </summary>
    [SessionData(false)]
    public string TestTrack
    {
      get => testTrack;
      set
      {
        // string.Equals on two strings is ordinal and case-sensitive, and two nulls compare equal.
        // So "abc" to "ABC" notifies, while null to null does not.
        if (string.Equals(testTrack, value))
          return;
        testTrack = value;
        OnPropertyChanged();
      }
    }

    [SessionData(false)]
    public string TestFacility
    {
      get => testFacility;
      set
      {
        if (string.Equals(testFacility, value))
          return;
        testFacility = value;
        OnPropertyChanged();
      }
    }

    [SessionData(false)]
    public string Comments
    {
      get => comments;
      set
      {
        if (string.Equals(comments, value))
          return;
        comments = value;
        OnPropertyChanged();
      }
    }

    [SessionData(false)]
    public string Weather
    {
      get => weather;
      set
      {
        if (string.Equals(weather, value))
          return;
        weather = value;
        OnPropertyChanged();
      }
    }

    /// <summary>
    /// The numeric properties mark TestTrack-style setters, but use Maths.Compare rather than ==.
    /// </summary>
    [SessionData(false)]
    public double Temperature
    {
      get => temperature;
      set
      {
        // Whether a new temperature counts as a change is decided by Maths.Compare, not by ==. Any
        // tolerance it applies therefore decides whether the notification fires.
        if (Maths.Compare(temperature, value) == ValueIs.Equal)
          return;
        temperature = value;
        OnPropertyChanged();
      }
    }

    [SessionData(false)]
    public double TrackTemperature
    {
      get => trackTemperature;
      set
      {
        if (Maths.Compare(trackTemperature, value) == ValueIs.Equal)
          return;
        trackTemperature = value;
        OnPropertyChanged();
      }
    }

    [SessionData(false)]
    public double Humidity
    {
      get => humidity;
      set
      {
        if (Maths.Compare(humidity, value) == ValueIs.Equal)
          return;
        humidity = value;
        OnPropertyChanged();
      }
    }

    /// <summary>
    /// WindSpeed's setter is also the only path that can move it off its initial value of 5.
    /// </summary>
    [SessionData(false)]
    public double WindSpeed
    {
      get => windSpeed;
      set
      {
        if (Maths.Compare(windSpeed, value) == ValueIs.Equal)
          return;
        windSpeed = value;
        OnPropertyChanged();
      }
    }

    [SessionData(false)]
    public string VehicleModel
    {
      get => vehicleModel;
      set
      {
        if (string.Equals(vehicleModel, value))
          return;
        vehicleModel = value;
        OnPropertyChanged();
      }
    }

    [SessionData(false)]
    public double Power
    {
      get => power;
      set
      {
        if (Maths.Compare(power, value) == ValueIs.Equal)
          return;
        power = value;
        OnPropertyChanged();
      }
    }

    [SessionData(false)]
    public double KerbMass
    {
      get => kerbMass;
      set
      {
        if (Maths.Compare(kerbMass, value) == ValueIs.Equal)
          return;
        kerbMass = value;
        OnPropertyChanged();
      }
    }

    /// <summary>
    /// VehicleNumber, EngineModel and EngineNumber sit before DriverName here, though their fields
    /// are declared in a different order; notifications use the property, not the field order.
    /// </summary>
    [SessionData(false)]
    public string VehicleNumber
    {
      get => vehicleNumber;
      set
      {
        if (string.Equals(vehicleNumber, value))
          return;
        vehicleNumber = value;
        OnPropertyChanged();
      }
    }

    [SessionData(false)]
    public string EngineModel
    {
      get => engineModel;
      set
      {
        if (string.Equals(engineModel, value))
          return;
        engineModel = value;
        OnPropertyChanged();
      }
    }

    [SessionData(false)]
    public string EngineNumber
    {
      get => engineNumber;
      set
      {
        if (string.Equals(engineNumber, value))
          return;
        engineNumber = value;
        OnPropertyChanged();
      }
    }

    [SessionData(false)]
    public string DriverName
    {
      get => driverName;
      set
      {
        if (string.Equals(driverName, value))
          return;
        driverName = value;
        OnPropertyChanged();
      }
    }

    [SessionData(false)]
    public string FrontTyreMake
    {
      get => frontTyreMake;
      set
      {
        if (string.Equals(frontTyreMake, value))
          return;
        frontTyreMake = value;
        OnPropertyChanged();
      }
    }

    [SessionData(false)]
    public string RearTyreMake
    {
      get => rearTyreMake;
      set
      {
        if (string.Equals(rearTyreMake, value))
          return;
        rearTyreMake = value;
        OnPropertyChanged();
      }
    }

    [SessionData(false)]
    public string FrontTyreDimensions
    {
      get => frontTyreDimensions;
      set
      {
        if (string.Equals(frontTyreDimensions, value))
          return;
        frontTyreDimensions = value;
        OnPropertyChanged();
      }
    }

    [SessionData(false)]
    public string RearTyreDimensions
    {
      get => rearTyreDimensions;
      set
      {
        if (string.Equals(rearTyreDimensions, value))
          return;
        rearTyreDimensions = value;
        OnPropertyChanged();
      }
    }

    [SessionData(false)]
    public string FrontTyreModel
    {
      get => frontTyreModel;
      set
      {
        if (string.Equals(frontTyreModel, value))
          return;
        frontTyreModel = value;
        OnPropertyChanged();
      }
    }

    [SessionData(false)]
    public string RearTyreModel
    {
      get => rearTyreModel;
      set
      {
        if (string.Equals(rearTyreModel, value))
          return;
        rearTyreModel = value;
        OnPropertyChanged();
      }
    }

    /// <summary>
    /// Tyre pressures use the same Maths.Compare test as the other numeric values, so front and
    /// rear are each compared only against their own stored value.
    /// </summary>
    [SessionData(false)]
    public double FrontTyrePressure
    {
      get => frontTyrePressure;
      set
      {
        if (Maths.Compare(frontTyrePressure, value) == ValueIs.Equal)
          return;
        frontTyrePressure = value;
        OnPropertyChanged();
      }
    }

    [SessionData(false)]
    public double RearTyrePressure
    {
      get => rearTyrePressure;
      set
      {
        if (Maths.Compare(rearTyrePressure, value) == ValueIs.Equal)
          return;
        rearTyrePressure = value;
        OnPropertyChanged();
      }
    }

    [SessionData(false)]
    public string FrontWheelDimensions
    {
      get => frontWheelDimensions;
      set
      {
        if (string.Equals(frontWheelDimensions, value))
          return;
        frontWheelDimensions = value;
        OnPropertyChanged();
      }
    }

    [SessionData(false)]
    public string RearWheelDimensions
    {
      get => rearWheelDimensions;
      set
      {
        if (string.Equals(rearWheelDimensions, value))
          return;
        rearWheelDimensions = value;
        OnPropertyChanged();
      }
    }
    
    #endregion Public Properties

    #region Protected Properties

    /// <summary>
    /// Overrides the base class's tab count with a fixed value of 5 for this test's session data.
    /// </summary>
    protected override int? NumberOfTabs => 5;

    #endregion Protected Properties
  }
}
