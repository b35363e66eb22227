namespace Melmevo.VBOXTestSuite.R79Test.Csf
{
  #region Using Directives

  using Melmevo.Core;
  using Melmevo.VBOXTestSuite.PluginBase;
    #endregion

  /// <summary>
  /// Defines is the <see cref="R79CsfSessionData"/> class.
  /// </summary>
  public class R79CsfSessionData : SessionDataBase
  {
    #region Private Members

    #region Headings

    /// <summary>
    /// The test track string for storage
    /// </summary>
    private string testTrack;

    /// <summary>
    /// The test facility string for storage
    /// </summary>
    private string testFacility;

    /// <summary>
    /// The comments stirng for storage
    /// </summary>
    private string comments;

    /// <summary>
    /// The weather string for storage
    /// </summary>
    private string weather;

    /// <summary>
    /// The ambient temperature for storage 
    /// </summary>
    private double temperature;

    /// <summary>
    /// The track temperature for storage
    /// </summary>
    private double trackTemperature;

    /// <summary>
    /// The humidity for storage
    /// </summary>
    private double humidity;

    #endregion

    #region Vehicle

    /// <summary>
    /// The vehicle model string for storage
    /// </summary>
    private string vehicleModel;

    /// <summary>
    /// The power info for storage
    /// </summary>
    private double power;

    /// <summary>
    /// The kerb weight for storage
    /// </summary>
    private double kerbMass;

    /// <summary>
    /// The driver string for storage
    /// </summary>
    private string driverName;

    #endregion

    #region Tyres & Wheels

    /// <summary>
    /// The front tyre make for storage
    /// </summary>
    private string frontTyreMake;

    /// <summary>
    /// The rear tyre make for storage
    /// </summary>
    private string rearTyreMake;

    /// <summary>
    /// The front Tyre dimensions for storage
    /// </summary>
    private string frontTyreDimensions;

    /// <summary>
    /// The rear tyre dimensions for storage
    /// </summary>
    private string rearTyreDimensions;

    /// <summary>
    /// The front tyre model for storage
    /// </summary>
    private string frontTyreModel;

    /// <summary>
    /// The rear tyre model for storage
    /// </summary>
    private string rearTyreModel;

    /// <summary>
    /// The front tyre pressure for storage
    /// </summary>
    private double frontTyrePressure;

    /// <summary>
    /// The rear tyre pressure for storage
    /// </summary>
    private double rearTyrePressure;

    /// <summary>
    /// The front wheel dimensions for storage
    /// </summary>
    private string frontWheelDimensions;

    /// <summary>
    /// The rear wheel dimensions for storage
    /// </summary>
    private string rearWheelDimensions;

    #endregion

        #region Additional Fields
        /// <summary>
        /// The wind speed for storage
        /// </summary>
        private double windSpeed = 5;

        /// <summary>
        /// The vehicle number for storage
        /// </summary>
        private string vehicleNumber;

        /// <summary>
        /// The engine model for storage
        /// </summary>
        private string engineModel;

        /// <summary>
        /// The engine number for storage
        /// </summary>
        private string engineNumber;
        #endregion

        #endregion // Private Members
        #region Properties
        #region Heading Properties

        /// <summary>
        /// Gets or sets the test track string for storage
        /// </summary>
        [SessionData]
    public string TestTrack
    {
      get
      {
        return this.testTrack;
      }

      set
      {
        // Equals(object, object) returns true when both are null, so setting null over null raises
        // no change notification, and the comparison is ordinal and case-sensitive, so "abc" to
        // "ABC" does notify.
        if (Equals(this.testTrack, value))
        {
          return;
        }

        this.testTrack = value;
        // The name string must match the property name exactly, since bindings and session storage
        // listen for it; a typo here would silently stop the view updating.
        this.OnPropertyChanged("TestTrack");
      }
    }

    /// <summary>
    /// Gets or sets the test facility string for storage
    /// </summary>
    [SessionData]
    public string TestFacility
    {
      get
      {
        return this.testFacility;
      }

      set
      {
        if (Equals(this.testFacility, value))
        {
          return;
        }

        this.testFacility = value;
        this.OnPropertyChanged("TestFacility");
      }
    }

    /// <summary>
    /// Gets or sets the comments string for storage
    /// </summary>
    [SessionData]
    public string Comments
    {
      get
      {
        return this.comments;
      }

      set
      {
        if (Equals(this.comments, value))
        {
          return;
        }

        this.comments = value;
        this.OnPropertyChanged("Comments");
      }
    }

    /// <summary>
    /// Gets or sets the weather string for storage
    /// </summary>
    [SessionData]
    public string Weather
    {
      get
      {
        return this.weather;
      }

      set
      {
        if (Equals(this.weather, value))
        {
          return;
        }

        this.weather = value;
        this.OnPropertyChanged("Weather");
      }
    }

    /// <summary>
    /// Gets or sets the Ambient Temperature string for storage
    /// </summary>
    [SessionData]
    public double Temperature
    {
      get
      {
        return this.temperature;
      }

      set
      {
        // Doubles are compared through Maths.Compare rather than ==, so a value that differs only
        // within its tolerance counts as unchanged and raises no notification.
        if (Maths.Compare(this.temperature, value) == Core.ValueIs.EqualTo)
        {
          return;
        }

        this.temperature = value;
        // The notification is raised only after the field is written, so a listener reading
        // Temperature in its handler sees the new value.
        this.OnPropertyChanged("Temperature");
      }
    }

    /// <summary>
    /// Gets or sets the Track Temperature string for storage
    /// </summary>
    [SessionData]
    public double TrackTemperature
    {
      get
      {
        return this.trackTemperature;
      }

      set
      {
        // Same tolerant comparison as Temperature; an edit within the tolerance of the stored
        // value is dropped and the old value is kept.
        if (Maths.Compare(this.trackTemperature, value) == Core.ValueIs.EqualTo)
        {
          return;
        }

        this.trackTemperature = value;
        this.OnPropertyChanged("TrackTemperature");
      }
    }

    /// <summary>
    /// Gets or sets the Humidity string for storage
    /// </summary>
    [SessionData]
    public double Humidity
    {
      get
      {
        return this.humidity;
      }

      set
      {
        // Same tolerant comparison; no range is enforced here, so a humidity outside 0 to 100 is
        // stored as given.
        if (Maths.Compare(this.humidity, value) == Core.ValueIs.EqualTo)
        {
          return;
        }

        this.humidity = value;
        this.OnPropertyChanged("Humidity");
      }
    }

    /// <summary>
    /// WindSpeed starts at 5 rather than 0, so a session that never sets it still stores 5.
    /// </summary>
    [SessionData]
    public double WindSpeed
    {
      get
      {
        return this.windSpeed;
      }

      set
      {
        // Because the field starts at 5, setting 5 on a new instance counts as no change and
        // raises no notification.
        if (Maths.Compare(this.windSpeed, value) == Core.ValueIs.EqualTo)
        {
          return;
        }

        this.windSpeed = value;
        this.OnPropertyChanged("WindSpeed");
      }
    }

    #endregion

    #region Vehicle Properties

    /// <summary>
    /// Gets or sets the vehicle model string for storage
    /// </summary>
    [SessionData]
    public string VehicleModel
    {
      get
      {
        return this.vehicleModel;
      }

      set
      {
        // Null and empty are different values here, so clearing a field from null to an empty
        // string raises a notification.
        if (Equals(this.vehicleModel, value))
        {
          return;
        }

        this.vehicleModel = value;
        this.OnPropertyChanged("VehicleModel");
      }
    }

    /// <summary>
    /// Gets or sets the power info for storage
    /// </summary>
    [SessionData]
    public double Power
    {
      get
      {
        return this.power;
      }

      set
      {
        // No sign or range check is made, so zero or negative power is stored as given.
        if (Maths.Compare(this.power, value) == Core.ValueIs.EqualTo)
        {
          return;
        }

        this.power = value;
        this.OnPropertyChanged("Power");
      }
    }

    /// <summary>
    /// Gets or sets the kerb mass for storage
    /// </summary>
    [SessionData]
    public double KerbMass
    {
      get
      {
        return this.kerbMass;
      }

      set
      {
        // As with the other doubles, a change within the Maths.Compare tolerance is ignored.
        if (Maths.Compare(this.kerbMass, value) == Core.ValueIs.EqualTo)
        {
          return;
        }

        this.kerbMass = value;
        this.OnPropertyChanged("KerbMass");
      }
    }

    /// <summary>
    /// Gets or sets the vehicle serial number for storage
    /// </summary>
    [SessionData]
    public string VehicleNumber
    {
      get
      {
        return this.vehicleNumber;
      }

      set
      {
        // The vehicle number is held as a string, so leading zeros and letters are kept as
        // entered.
        if (Equals(this.vehicleNumber, value))
        {
          return;
        }

        this.vehicleNumber = value;
        this.OnPropertyChanged("VehicleNumber");
      }
    }

    /// <summary>
    /// Gets or sets the vehicle Engine model for storage
    /// </summary>
    [SessionData]
    public string EngineModel
    {
      get
      {
        return this.engineModel;
      }

      set
      {
        if (Equals(this.engineModel, value))
        {
          return;
        }

        this.engineModel = value;
        this.OnPropertyChanged("EngineModel");
      }
    }

    /// <summary>
    /// Gets or sets the vehicle Engine Number for storage
    /// </summary>
    [SessionData]
    public string EngineNumber
    {
      get
      {
        return this.engineNumber;
      }

      set
      {
        if (Equals(this.engineNumber, value))
        {
          return;
        }

        this.engineNumber = value;
        this.OnPropertyChanged("EngineNumber");
      }
    }

    /// <summary>
    /// Gets or sets the driver name string for storage
    /// </summary>
    [SessionData]
    public string DriverName
    {
      get
      {
        return this.driverName;
      }

      set
      {
        if (Equals(this.driverName, value))
        {
          return;
        }

        this.driverName = value;
        this.OnPropertyChanged("DriverName");
      }
    }

    #endregion

    #region Tyre Properties

    /// <summary>
    /// Gets or sets the front tyre make for storage
    /// </summary>
    [SessionData]
    public string FrontTyreMake
    {
      get
      {
        return this.frontTyreMake;
      }

      set
      {
        if (Equals(this.frontTyreMake, value))
        {
          return;
        }

        this.frontTyreMake = value;
        this.OnPropertyChanged("FrontTyreMake");
      }
    }

    /// <summary>
    /// Gets or sets the rear tyre make for storage
    /// </summary>
    [SessionData]
    public string RearTyreMake
    {
      get
      {
        return this.rearTyreMake;
      }

      set
      {
        if (Equals(this.rearTyreMake, value))
        {
          return;
        }

        this.rearTyreMake = value;
        this.OnPropertyChanged("RearTyreMake");
      }
    }

    /// <summary>
    /// Gets or sets the front tyre dimensions for storage
    /// </summary>
    [SessionData]
    public string FrontTyreDimensions
    {
      get
      {
        return this.frontTyreDimensions;
      }

      set
      {
        if (Equals(this.frontTyreDimensions, value))
        {
          return;
        }

        this.frontTyreDimensions = value;
        this.OnPropertyChanged("FrontTyreDimensions");
      }
    }

    /// <summary>
    /// Gets or sets the rear tyre dimensions for storage
    /// </summary>
    [SessionData]
    public string RearTyreDimensions
    {
      get
      {
        return this.rearTyreDimensions;
      }

      set
      {
        if (Equals(this.rearTyreDimensions, value))
        {
          return;
        }

        this.rearTyreDimensions = value;
        this.OnPropertyChanged("RearTyreDimensions");
      }
    }

    /// <summary>
    /// Gets or sets the front tyre model for storage
    /// </summary>
    [SessionData]
    public string FrontTyreModel
    {
      get
      {
        return this.frontTyreModel;
      }

      set
      {
        if (Equals(this.frontTyreModel, value))
        {
          return;
        }

        this.frontTyreModel = value;
        this.OnPropertyChanged("FrontTyreModel");
      }
    }

    /// <summary>
    /// Gets or sets the rear tyre model for storage
    /// </summary>
    [SessionData]
    public string RearTyreModel
    {
      get
      {
        return this.rearTyreModel;
      }

      set
      {
        if (Equals(this.rearTyreModel, value))
        {
          return;
        }

        this.rearTyreModel = value;
        this.OnPropertyChanged("RearTyreModel");
      }
    }

    /// <summary>
    /// Gets or sets the front Tyre pressure for storage
    /// </summary>
    [SessionData]
    public double FrontTyrePressure
    {
      get
      {
        return this.frontTyrePressure;
      }

      set
      {
        // Pressure is stored as a plain double with no unit attached; callers must agree on the
        // unit.
        if (Maths.Compare(this.frontTyrePressure, value) == Core.ValueIs.EqualTo)
        {
          return;
        }

        this.frontTyrePressure = value;
        this.OnPropertyChanged("FrontTyrePressure");
      }
    }

    /// <summary>
    /// Gets or sets the rear Tyre pressure for storage
    /// </summary>
    [SessionData]
    public double RearTyrePressure
    {
      get
      {
        return this.rearTyrePressure;
      }

      set
      {
        if (Maths.Compare(this.rearTyrePressure, value) == Core.ValueIs.EqualTo)
        {
          return;
        }

        this.rearTyrePressure = value;
        this.OnPropertyChanged("RearTyrePressure");
      }
    }

    /// <summary>
    /// Gets or sets the front wheel dimensions for storage
    /// </summary>
    [SessionData]
    public string FrontWheelDimensions
    {
      get
      {
        return this.frontWheelDimensions;
      }

      set
      {
        if (Equals(this.frontWheelDimensions, value))
        {
          return;
        }

        this.frontWheelDimensions = value;
        this.OnPropertyChanged("FrontWheelDimensions");
      }
    }

    /// <summary>
    /// Gets or sets the rear wheel dimensions for storage
    /// </summary>
    [SessionData]
    public string RearWheelDimensions
    {
      get
      {
        return this.rearWheelDimensions;
      }

      set
      {
        if (Equals(this.rearWheelDimensions, value))
        {
          return;
        }

        this.rearWheelDimensions = value;
        this.OnPropertyChanged("RearWheelDimensions");
      }
    }

    #endregion

    /// <summary>
    /// Gets the number of tabs required for the Session Data tab.
    /// </summary>
    protected override int? NumberOfTabs
    {
      // Fixed at five tabs, so a new group of fields needs this count changed as well.
      get { return 5;}
    }
    #endregion // Properties
  }
}
