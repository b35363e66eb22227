/*
 * Holds the details recorded for a dooring test session: track and facility, weather and
 * temperatures, vehicle and engine, driver, and tyres and wheels. Each property stores into a
 * private field and calls OnPropertyChanged only when the new value differs. Strings are compared
 * by the static string.Equals and doubles by Maths.Compare. Every property carries
 * SessionData(false), and NumberOfTabs is overridden to 5. Fields start null or 0, except wind
 * speed, which starts at 5.
 */
using Melmevo.Core;
using Melmevo.VBOXTestSuite.PluginBase;

namespace Melmevo.VBOXTestSuite.DooringTest;

public class DooringSessionData : SessionDataBase
{
    #region Session

    /// <summary>
    /// This is the template for every string property below. The getter returns the backing field,
    /// and the setter assigns and notifies in one guarded step.
    /// </summary>
    [SessionData(false)]
    public string TestTrack
    {
        get => testTrack;
        set
        {
            // The static string.Equals compares ordinally and accepts nulls. Null over null raises
            // nothing, while "a" over "A" counts as a change and notifies.
            if (!string.Equals(testTrack, value))
            {
                testTrack = value;
                // The field is assigned before the notification, so handlers that read TestTrack
                // see the new value.
                OnPropertyChanged(nameof(TestTrack));
            }
        }
    }

    [SessionData(false)]
    public string TestFacility
    {
        get => testFacility;
        set
        {
            if (!string.Equals(testFacility, value))
            {
                testFacility = value;
                OnPropertyChanged(nameof(TestFacility));
            }
        }
    }

    /// <summary>
    /// No trimming or length limit is applied. Any string is stored as given, and null over an
    /// empty string counts as a change.
    /// </summary>
    [SessionData(false)]
    public string Comments
    {
        get => comments;
        set
        {
            if (!string.Equals(comments, value))
            {
                comments = value;
                OnPropertyChanged(nameof(Comments));
            }
        }
    }

    #endregion

    #region Environment

    [SessionData(false)]
    public string Weather
    {
        get => weather;
        set
        {
            if (!string.Equals(weather, value))
            {
                weather = value;
                OnPropertyChanged(nameof(Weather));
            }
        }
    }

    /// <summary>
    /// This is the template for the double properties. The getter returns the field, and the setter
    /// checks through Maths.Compare rather than == before storing and notifying.
    /// </summary>
    [SessionData(false)]
    public double Temperature
    {
        get => temperature;
        set
        {
            // Only a result other than ValueIs.EqualTo stores the value. Whatever Maths.Compare
            // treats as equal leaves the field and listeners untouched.
            if (Maths.Compare(temperature, value) != ValueIs.EqualTo)
            {
                temperature = value;
                OnPropertyChanged(nameof(Temperature));
            }
        }
    }

    [SessionData(false)]
    public double TrackTemperature
    {
        get => trackTemperature;
        set
        {
            if (Maths.Compare(trackTemperature, value) != ValueIs.EqualTo)
            {
                trackTemperature = value;
                OnPropertyChanged(nameof(TrackTemperature));
            }
        }
    }

    [SessionData(false)]
    public double Humidity
    {
        get => humidity;
        set
        {
            if (Maths.Compare(humidity, value) != ValueIs.EqualTo)
            {
                humidity = value;
                OnPropertyChanged(nameof(Humidity));
            }
        }
    }

    /// <summary>
    /// This is the only property whose backing field starts at a non-default value; see windSpeed.
    /// </summary>
    [SessionData(false)]
    public double WindSpeed
    {
        get => windSpeed;
        set
        {
            if (Maths.Compare(windSpeed, value) != ValueIs.EqualTo)
            {
                windSpeed = value;
                OnPropertyChanged(nameof(WindSpeed));
            }
        }
    }

    #endregion

    #region Vehicle

    [SessionData(false)]
    public string VehicleModel
    {
        get => vehicleModel;
        set
        {
            if (!string.Equals(vehicleModel, value))
            {
                vehicleModel = value;
                OnPropertyChanged(nameof(VehicleModel));
            }
        }
    }

    /// <summary>
    /// No unit or range is enforced for Power, KerbMass or the other doubles. Negative values are
    /// stored like any other.
    /// </summary>
    [SessionData(false)]
    public double Power
    {
        get => power;
        set
        {
            if (Maths.Compare(power, value) != ValueIs.EqualTo)
            {
                power = value;
                OnPropertyChanged(nameof(Power));
            }
        }
    }

    [SessionData(false)]
    public double KerbMass
    {
        get => kerbMass;
        set
        {
            if (Maths.Compare(kerbMass, value) != ValueIs.EqualTo)
            {
                kerbMass = value;
                OnPropertyChanged(nameof(KerbMass));
            }
        }
    }

    /// <summary>
    /// VehicleNumber, EngineModel and EngineNumber are strings, so identifiers are kept exactly as
    /// typed, with no numeric parsing.
    /// </summary>
    [SessionData(false)]
    public string VehicleNumber
    {
        get => vehicleNumber;
        set
        {
            if (!string.Equals(vehicleNumber, value))
            {
                vehicleNumber = value;
                OnPropertyChanged(nameof(VehicleNumber));
            }
        }
    }

    [SessionData(false)]
    public string EngineModel
    {
        get => engineModel;
        set
        {
            if (!string.Equals(engineModel, value))
            {
                engineModel = value;
                OnPropertyChanged(nameof(EngineModel));
            }
        }
    }

    [SessionData(false)]
    public string EngineNumber
    {
        get => engineNumber;
        set
        {
            if (!string.Equals(engineNumber, value))
            {
                engineNumber = value;
                OnPropertyChanged(nameof(EngineNumber));
            }
        }
    }

    #endregion

    #region Driver

    /// <summary>
    /// A driver name that differs only in letter case still counts as a change and raises a
    /// notification.
    /// </summary>
    [SessionData(false)]
    public string DriverName
    {
        get => driverName;
        set
        {
            if (!string.Equals(driverName, value))
            {
                driverName = value;
                OnPropertyChanged(nameof(DriverName));
            }
        }
    }

    #endregion

    #region Wheels/Tyres

    /// <summary>
    /// The tyre and wheel properties come in front/rear pairs that are stored and notified
    /// independently. Setting one never touches its partner.
    /// </summary>
    [SessionData(false)]
    public string FrontTyreMake
    {
        get => frontTyreMake;
        set
        {
            if (!string.Equals(frontTyreMake, value))
            {
                frontTyreMake = value;
                OnPropertyChanged(nameof(FrontTyreMake));
            }
        }
    }

    [SessionData(false)]
    public string RearTyreMake
    {
        get => rearTyreMake;
        set
        {
            if (!string.Equals(rearTyreMake, value))
            {
                rearTyreMake = value;
                OnPropertyChanged(nameof(RearTyreMake));
            }
        }
    }

    [SessionData(false)]
    public string FrontTyreDimensions
    {
        get => frontTyreDimensions;
        set
        {
            if (!string.Equals(frontTyreDimensions, value))
            {
                frontTyreDimensions = value;
                OnPropertyChanged(nameof(FrontTyreDimensions));
            }
        }
    }

    [SessionData(false)]
    public string RearTyreDimensions
    {
        get => rearTyreDimensions;
        set
        {
            if (!string.Equals(rearTyreDimensions, value))
            {
                rearTyreDimensions = value;
                OnPropertyChanged(nameof(RearTyreDimensions));
            }
        }
    }

    [SessionData(false)]
    public string FrontTyreModel
    {
        get => frontTyreModel;
        set
        {
            if (!string.Equals(frontTyreModel, value))
            {
                frontTyreModel = value;
                OnPropertyChanged(nameof(FrontTyreModel));
            }
        }
    }

    [SessionData(false)]
    public string RearTyreModel
    {
        get => rearTyreModel;
        set
        {
            if (!string.Equals(rearTyreModel, value))
            {
                rearTyreModel = value;
                OnPropertyChanged(nameof(RearTyreModel));
            }
        }
    }

    /// <summary>
    /// The tyre pressures are the only doubles in this region and go through Maths.Compare. The
    /// other tyre and wheel details are strings.
    /// </summary>
    [SessionData(false)]
    public double FrontTyrePressure
    {
        get => frontTyrePressure;
        set
        {
            if (Maths.Compare(frontTyrePressure, value) != ValueIs.EqualTo)
            {
                frontTyrePressure = value;
                OnPropertyChanged(nameof(FrontTyrePressure));
            }
        }
    }

    [SessionData(false)]
    public double RearTyrePressure
    {
        get => rearTyrePressure;
        set
        {
            if (Maths.Compare(rearTyrePressure, value) != ValueIs.EqualTo)
            {
                rearTyrePressure = value;
                OnPropertyChanged(nameof(RearTyrePressure));
            }
        }
    }

    [SessionData(false)]
    public string FrontWheelDimensions
    {
        get => frontWheelDimensions;
        set
        {
            if (!string.Equals(frontWheelDimensions, value))
            {
                frontWheelDimensions = value;
                OnPropertyChanged(nameof(FrontWheelDimensions));
            }
        }
    }

    [SessionData(false)]
    public string RearWheelDimensions
    {
        get => rearWheelDimensions;
        set
        {
            if (!string.Equals(rearWheelDimensions, value))
            {
                rearWheelDimensions = value;
                OnPropertyChanged(nameof(RearWheelDimensions));
            }
        }
    }
    #endregion

    /// <summary>
    /// The tab count is fixed at 5 regardless of the session values.
    /// </summary>
    protected override int? NumberOfTabs => 5;
    /// <summary>
    /// Backing fields for the properties above. Strings start null and doubles start at 0 unless
    /// initialised here.
    /// </summary>
    private string testTrack;
    private string testFacility;
    private string comments;

    private string weather;
    private double temperature;
    private double trackTemperature;
    private double humidity;
    /// <summary>
    /// A fresh session reads WindSpeed as 5 before anything is set. A first assignment of 5
    /// compares equal and raises no OnPropertyChanged.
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
    /// <summary>
    /// These fields sit after the wheel fields but back the VehicleNumber, EngineModel and
    /// EngineNumber properties in the Vehicle region.
    /// </summary>
    private string vehicleNumber;
    private string engineModel;
    private string engineNumber;
}
