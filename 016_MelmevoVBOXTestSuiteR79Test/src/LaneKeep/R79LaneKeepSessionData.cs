using System;
using Melmevo.Core;
using Melmevo.VBOXTestSuite.PluginBase;

namespace Melmevo.VBOXTestSuite.R79Test.LaneKeep
{
	/// <summary>
	/// A session data class used to store general information for the R79 Lane Keep test.
	/// </summary>
	public class R79LaneKeepSessionData : SessionDataBase
	{
		#region Private members

		/// <summary>
		/// Every field starts at its type default (null for strings, 0 for doubles) except
		/// windSpeed, so a new session reports a wind speed of 5 until the user changes it.
		/// </summary>
		private string testTrack;
		private string testFacility;
		private string comments;
		private string weather;
		private double temperature;
		private double trackTemperature;
		private double humidity;
		/// <summary>
		/// The only non-zero default in this class; the other numeric fields read 0 until set.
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
		#endregion

		/// <summary>
		/// Initialises a new instance of the <see cref="R79LaneKeepSessionData"/> class.
		/// </summary>
		public R79LaneKeepSessionData()
			: base()
		{
		}

		#region General Properties

		/// <summary>
		/// Gets or sets the test track.
		/// </summary>
		/// <value>The test track.</value>
		[SessionData(false)]
		public string TestTrack
		{
			get
			{
				return testTrack;
			}
			set
			{
				// Setting the same text again returns early, so no PropertyChanged is raised and
				// bindings or save tracking are not triggered. string.Equals treats two nulls as
				// equal, but null and an empty string as different.
				if (string.Equals(testTrack, value))
				{
					return;
				}

				testTrack = value;
				// The string passed here must match the property name exactly, or bound views will
				// not refresh.
				OnPropertyChanged("TestTrack");
			}
		}

		/// <summary>
		/// Gets or sets the test facility.
		/// </summary>
		/// <value>The test facility.</value>
		[SessionData(false)]
		public string TestFacility
		{
			get
			{
				return testFacility;
			}
			set
			{
				if (string.Equals(testFacility, value))
				{
					return;
				}

				testFacility = value;
				OnPropertyChanged("TestFacility");
			}
		}

		/// <summary>
		/// Gets or sets the comments.
		/// </summary>
		/// <value>The comments.</value>
		[SessionData(false)]
		public string Comments
		{
			get
			{
				return comments;
			}
			set
			{
				if (string.Equals(comments, value))
				{
					return;
				}

				comments = value;
				OnPropertyChanged("Comments");
			}
		}

		/// <summary>
		/// Gets or sets the weather.
		/// </summary>
		/// <value>The weather.</value>
		[SessionData(false)]
		public string Weather
		{
			get
			{
				return weather;
			}
			set
			{
				if (string.Equals(weather, value))
				{
					return;
				}

				weather = value;
				OnPropertyChanged("Weather");
			}
		}

		/// <summary>
		/// Gets or sets the temperature.
		/// </summary>
		/// <value>The temperature.</value>
		[SessionData(false)]
		public double Temperature
		{
			get
			{
				return temperature;
			}
			set
			{
				// Numeric setters compare through Maths.Compare rather than ==, so a value it
				// reports as Equal to the stored one is ignored and raises no change notification.
				if (Maths.Compare(temperature, value) == ValueIs.Equal)
				{
					return;
				}

				temperature = value;
				// Each property is marked SessionData(false) and raises its own notification, so
				// adding a field here needs both the attribute and a matching OnPropertyChanged
				// name.
				OnPropertyChanged("Temperature");
			}
		}

		/// <summary>
		/// Gets or sets the track temperature.
		/// </summary>
		/// <value>The track temperature.</value>
		[SessionData(false)]
		public double TrackTemperature
		{
			get
			{
				return trackTemperature;
			}
			set
			{
				if (Maths.Compare(trackTemperature, value) == ValueIs.Equal)
				{
					return;
				}

				trackTemperature = value;
				OnPropertyChanged("TrackTemperature");
			}
		}

		/// <summary>
		/// Gets or sets the humidity.
		/// </summary>
		/// <value>The humidity.</value>
		[SessionData(false)]
		public double Humidity
		{
			get
			{
				return humidity;
			}
			set
			{
				if (Maths.Compare(humidity, value) == ValueIs.Equal)
				{
					return;
				}

				humidity = value;
				OnPropertyChanged("Humidity");
			}
		}

		/// <summary>
		/// Gets or sets the wind speed.
		/// </summary>
		/// <value>The wind speed.</value>
		[SessionData(false)]
		public double WindSpeed
		{
			get
			{
				return windSpeed;
			}
			set
			{
				if (Maths.Compare(windSpeed, value) == ValueIs.Equal)
				{
					return;
				}

				// Setting 0 is treated as a real change from the default of 5 and is stored as is.
				windSpeed = value;
				OnPropertyChanged("WindSpeed");
			}
		}

		#endregion

		#region Vehicle Properties

		/// <summary>
		/// Gets or sets the vehicle model.
		/// </summary>
		/// <value>The vehicle model.</value>
		[SessionData(false)]
		public string VehicleModel
		{
			get
			{
				return vehicleModel;
			}
			set
			{
				if (string.Equals(vehicleModel, value))
				{
					return;
				}

				vehicleModel = value;
				OnPropertyChanged("VehicleModel");
			}
		}

		/// <summary>
		/// Gets or sets the power.
		/// </summary>
		/// <value>The power.</value>
		[SessionData(false)]
		public double Power
		{
			get
			{
				return power;
			}
			set
			{
				if (Maths.Compare(power, value) == ValueIs.Equal)
				{
					return;
				}

				power = value;
				OnPropertyChanged("Power");
			}
		}

		/// <summary>
		/// Gets or sets the kerb mass.
		/// </summary>
		/// <value>The kerb mass.</value>
		[SessionData(false)]
		public double KerbMass
		{
			get
			{
				return kerbMass;
			}
			set
			{
				if (Maths.Compare(kerbMass, value) == ValueIs.Equal)
				{
					return;
				}

				kerbMass = value;
				OnPropertyChanged("KerbMass");
			}
		}

		/// <summary>
		/// Gets or sets the vehicle number.
		/// </summary>
		/// <value>The vehicle number.</value>
		[SessionData(false)]
		public string VehicleNumber
		{
			get
			{
				return vehicleNumber;
			}
			set
			{
				if (string.Equals(vehicleNumber, value))
				{
					return;
				}

				vehicleNumber = value;
				OnPropertyChanged("VehicleNumber");
			}
		}

		/// <summary>
		/// Gets or sets the engine model.
		/// </summary>
		/// <value>The engine model.</value>
		[SessionData(false)]
		public string EngineModel
		{
			get
			{
				return engineModel;
			}
			set
			{
				if (string.Equals(engineModel, value))
				{
					return;
				}

				engineModel = value;
				OnPropertyChanged("EngineModel");
			}
		}

		/// <summary>
		/// Gets or sets the engine number.
		/// </summary>
		/// <value>The engine number.</value>
		[SessionData(false)]
		public string EngineNumber
		{
			get
			{
				return engineNumber;
			}
			set
			{
				if (string.Equals(engineNumber, value))
				{
					return;
				}

				engineNumber = value;
				OnPropertyChanged("EngineNumber");
			}
		}

		#endregion

		/// <summary>
		/// Gets or sets the name of the driver.
		/// </summary>
		/// <value>
		/// The name of the driver.
		/// </value>
		[SessionData(false)]
		public string DriverName
		{
			get
			{
				return driverName;
			}
			// DriverName sits outside the regions but follows the same equality and notify rule as
			// the other string properties.
			set
			{
				if (string.Equals(driverName, value))
				{
					return;
				}

				driverName = value;
				OnPropertyChanged("DriverName");
			}
		}

		#region Tyre Properties

		/// <summary>
		/// Gets or sets the front tyre make.
		/// </summary>
		/// <value>The front tyre make.</value>
		[SessionData(false)]
		public string FrontTyreMake
		{
			get
			{
				return frontTyreMake;
			}
			set
			{
				if (string.Equals(frontTyreMake, value))
				{
					return;
				}

				frontTyreMake = value;
				OnPropertyChanged("FrontTyreMake");
			}
		}

		/// <summary>
		/// Gets or sets the rear tyre make.
		/// </summary>
		/// <value>The rear tyre make.</value>
		[SessionData(false)]
		public string RearTyreMake
		{
			get
			{
				return rearTyreMake;
			}
			set
			{
				if (string.Equals(rearTyreMake, value))
				{
					return;
				}

				rearTyreMake = value;
				OnPropertyChanged("RearTyreMake");
			}
		}

		/// <summary>
		/// Gets or sets the front tyre dimensions.
		/// </summary>
		/// <value>The front tyre dimensions.</value>
		[SessionData(false)]
		public string FrontTyreDimensions
		{
			get
			{
				return frontTyreDimensions;
			}
			set
			{
				if (string.Equals(frontTyreDimensions, value))
				{
					return;
				}

				frontTyreDimensions = value;
				OnPropertyChanged("FrontTyreDimensions");
			}
		}

		/// <summary>
		/// Gets or sets the rear tyre dimensions.
		/// </summary>
		/// <value>The rear tyre dimensions.</value>
		[SessionData(false)]
		public string RearTyreDimensions
		{
			get
			{
				return rearTyreDimensions;
			}
			set
			{
				if (string.Equals(rearTyreDimensions, value))
				{
					return;
				}

				rearTyreDimensions = value;
				OnPropertyChanged("RearTyreDimensions");
			}
		}

		/// <summary>
		/// Gets or sets the front tyre model.
		/// </summary>
		/// <value>The front tyre model.</value>
		[SessionData(false)]
		public string FrontTyreModel
		{
			get
			{
				return frontTyreModel;
			}
			set
			{
				if (string.Equals(frontTyreModel, value))
				{
					return;
				}

				frontTyreModel = value;
				OnPropertyChanged("FrontTyreModel");
			}
		}

		/// <summary>
		/// Gets or sets the rear tyre model.
		/// </summary>
		/// <value>The rear tyre model.</value>
		[SessionData(false)]
		public string RearTyreModel
		{
			get
			{
				return rearTyreModel;
			}
			set
			{
				if (string.Equals(rearTyreModel, value))
				{
					return;
				}

				rearTyreModel = value;
				OnPropertyChanged("RearTyreModel");
			}
		}

		/// <summary>
		/// Gets or sets the front tyre pressure.
		/// </summary>
		/// <value>The front tyre pressure.</value>
		[SessionData(false)]
		public double FrontTyrePressure
		{
			get
			{
				return frontTyrePressure;
			}
			set
			{
				// Tyre pressures have no unit conversion or range check here, so any double,
				// including negatives, is stored.
				if (Maths.Compare(frontTyrePressure, value) == ValueIs.Equal)
				{
					return;
				}

				frontTyrePressure = value;
				OnPropertyChanged("FrontTyrePressure");
			}
		}

		/// <summary>
		/// Gets or sets the rear tyre pressure.
		/// </summary>
		/// <value>The rear tyre pressure.</value>
		[SessionData(false)]
		public double RearTyrePressure
		{
			get
			{
				return rearTyrePressure;
			}
			set
			{
				if (Maths.Compare(rearTyrePressure, value) == ValueIs.Equal)
				{
					return;
				}

				rearTyrePressure = value;
				OnPropertyChanged("RearTyrePressure");
			}
		}

		#endregion
	
		#region Wheel Properties

		/// <summary>
		/// Gets or sets the front wheel dimensions.
		/// </summary>
		/// <value>The front wheel dimensions.</value>
		[SessionData(false)]
		public string FrontWheelDimensions
		{
			get
			{
				return frontWheelDimensions;
			}
			set
			{
				if (string.Equals(frontWheelDimensions, value))
				{
					return;
				}

				frontWheelDimensions = value;
				OnPropertyChanged("FrontWheelDimensions");
			}
		}

		/// <summary>
		/// Gets or sets the rear wheel dimensions.
		/// </summary>
		/// <value>The rear wheel dimensions.</value>
		[SessionData(false)]
		public string RearWheelDimensions
		{
			get
			{
				return rearWheelDimensions;
			}
			set
			{
				if (string.Equals(rearWheelDimensions, value))
				{
					return;
				}

				rearWheelDimensions = value;
				OnPropertyChanged("RearWheelDimensions");
			}
		}

		/// <summary>
		/// Get the number of tabs the options window should have.
		/// </summary>
		/// <value>The number of tabs.</value>
		protected override int? NumberOfTabs => 5;
		#endregion
	}
}
