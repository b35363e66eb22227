using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using Melmevo.DataSource;
using Melmevo.Utilities;
using Melmevo.Core;
using Melmevo.FileRoutines;
using Melmevo.VBOXTestSuite.PluginBase.MultipleRunsTest;
using Melmevo.VBOXTestSuite.PluginBase;
using Melmevo.VBOXTestSuite.R41Test.Properties;

namespace Melmevo.VBOXTestSuite.R41Test
{
	/// <summary>
	/// This class holds all the data that will be used on the report for
	/// all sessions and children.
	/// </summary>

	#region R41ReportData
	public class R41ReportData : MultipleRunsReportDataBase<R41SessionData, R41Settings, R41TestResult, R41LineResult>
	{

		/// <summary>
		/// Initializes a new instance of the <see cref="R41ReportData"/> class.
		/// </summary>
		/// <param name="header">The report header.</param>
		/// <param name="testResult">The test result.</param>
		/// <param name="lineResult">The line result.</param>
		public R41ReportData(ReportHeaderBase<R41SessionData, R41Settings> header,
								R41TestResult testResult, R41LineResult lineResult)
			: base(header, testResult, lineResult)
		{
		}

		/// <summary>
		/// Returns the caption of the column Acceleration.
		/// </summary>
		/// <value>
		/// The caption of the column Acceleration.
		/// </value>
		public string Caption_AccelerationColumn
		{
			get
			{
				return TestResult.GetColumnCaptionWithUnit("Accel");
			}
		}

		/// <summary>
		/// Returns the caption of the background noise.
		/// </summary>
		/// <value>
		/// The caption of background noise.
		/// </value>
		public string Caption_BackgroundNoise
		{
			get
			{
				return Resources.Caption_BackgroundNoise;
			}
		}

		/// <summary>
		/// Returns the caption of the calculated parameters.
		/// </summary>
		/// <value>
		/// The caption of the Calculated Parameters.
		/// </value>
		public string Caption_CalculatedParameters
		{
			get
			{
				return Resources.Caption_CalculatedParameters;
			}
		}

		/// <summary>
		/// Returns the caption of capacity.
		/// </summary>
		/// <value>
		/// The caption of the capacity.
		/// </value>
		public string Caption_Capacity
		{
			get
			{
				return Resources.Caption_Capacity;
			}
		}

		/// <summary>
		/// Returns the captions of the details of the session.
		/// </summary>
		/// <value>
		/// The captions of the details of the session.
		/// </value>
		public string Caption_DetailsOfSession
		{
			get
			{
				return Resources.Caption_DetailsOfSession;
			}
		}

		/// <summary>
		/// Returns the caption of engine.
		/// </summary>
		/// <value>
		/// The caption of the engine
		/// </value>
		public string Caption_Engine
		{
			get
			{
				return Resources.Caption_Engine;
			}
		}

		/// <summary>
		/// Returns the caption of exhaust sytem.
		/// </summary>
		/// <value>
		/// The caption of the exhaust system.
		/// </value>
		public string Caption_Exhaust
		{
			get
			{
				return Resources.Caption_Exhaust;
			}
		}

		/// <summary>
		/// Returns the caption of the front offset.
		/// </summary>
		/// <value>
		/// The caption of the front offset.
		/// </value>
		public string Caption_FrontOffset
		{
			get
			{
				return Resources.Caption_FrontOffset;
			}
		}

		/// <summary>
		/// Gets the caption gear.
		/// </summary>
		/// <value>
		/// The caption gear.
		/// </value>
		public string Caption_Gear
		{
			get
			{
				return Resources.Gear;
			}
		}

		/// <summary>
		/// Returns the caption of the idle rpm.
		/// </summary>
		/// <value>
		/// The caption of the idle rpm.
		/// </value>
		public string Caption_IdleRpm
		{
			get
			{
				return Resources.Caption_IdleRpm;
			}
		}

		/// <summary>
		/// Returns the caption of the kerb mass.
		/// </summary>
		/// <value>
		/// The caption of the kerb mass.
		/// </value>
		public string Caption_KerbMass
		{
			get
			{
				return Resources.Caption_KerbMass;
			}
		}

		/// <summary>
		/// Returns the caption of the length.
		/// </summary>
		/// <value>
		/// The caption of the length.
		/// </value>
		public string Caption_Length
		{
			get
			{
				return Resources.Caption_Length;
			}
		}

		/// <summary>
		/// Returns the caption of the make.
		/// </summary>
		/// <value>
		/// The caption of the make.
		/// </value>
		public string Caption_Make
		{
			get
			{
				return Resources.Caption_Make;
			}
		}

		/// <summary>
		/// Returns the caption of the maxmal allowed awot ref.
		/// </summary>
		/// <value>
		/// The caption of the maximal allowed awot ref.
		/// </value>
		public string Caption_MaximalAllowedAwotRef
		{
			get
			{
				return Resources.Caption_MaximalAllowedAwotRef;
			}
		}

		/// <summary>
		/// Returns the caption of the maximum rpm at the end.
		/// </summary>
		/// <value>
		/// The caption of the maximum rpm at the end.
		/// </value>
		public string Caption_MaximumRpmAtEnd
		{
			get
			{
				return Resources.Caption_MaximumRpmAtEnd;
			}
		}

		/// <summary>
		/// Returns the caption of the Microphone 1 column.
		/// </summary>
		/// <value>
		/// The caption of the Microphone 1.
		/// </value>
		public string Caption_Mic1MaxColumn
		{
			get
			{
				return TestResult.GetColumnCaptionWithUnit("Mic1Max");
			}
		}

		/// <summary>
		/// Returns the caption of the Microphone 2 column.
		/// </summary>
		/// <value>
		/// The caption of the Microphone 2.
		/// </value>
		public string Caption_Mic2MaxColumn
		{
			get
			{
				return TestResult.GetColumnCaptionWithUnit("Mic2Max");
			}
		}

		/// <summary>
		/// Returns the caption of the Veltart column.
		/// </summary>
		/// <value>
		/// The caption of the Veltart.
		/// </value>
		public string Caption_StartSpeedColumn
		{
			get
			{
				return TestResult.GetColumnCaptionWithUnit("Veltart");
			}
		}

		/// <summary>
		/// Returns the caption of the VelLine column.
		/// </summary>
		/// <value>
		/// The caption of the VelLine.
		/// </value>
		public string Caption_MidSpeedColumn
		{
			get
			{
				return TestResult.GetColumnCaptionWithUnit("VelLine");
			}
		}

		/// <summary>
		/// Returns the caption of the VelEnd column.
		/// </summary>
		/// <value>
		/// The caption of the VelEnd.
		/// </value>
		public string Caption_EndSpeedColumn
		{
			get
			{
				return TestResult.GetColumnCaptionWithUnit("VelEnd");
			}
		}

		/// <summary>
		/// Returns the caption of the minimal allowed awot ref.
		/// </summary>
		/// <value>
		/// The caption of the minimal allowed awot ref.
		/// </value>
		public string Caption_MinimalAllowedAwotRef
		{
			get
			{
				return Resources.Caption_MinimalAllowedAwotRef;
			}
		}

		/// <summary>
		/// Returns the caption of the minimum rpm at the start.
		/// </summary>
		/// <value>
		/// The caption of the minimum rpm at the start.
		/// </value>
		public string Caption_MinimumRpmAtStart
		{
			get
			{
				return Resources.Caption_MinimumRpmAtStart;
			}
		}

		/// <summary>
		/// Returns the caption of power.
		/// </summary>
		/// <value>
		/// The caption of the power.
		/// </value>
		public string Caption_Power
		{
			get
			{
				return Resources.Caption_Power;
			}
		}

		/// <summary>
		/// Returns the caption of power to mass ratio.
		/// </summary>
		/// <value>
		/// The caption of the power to mass ratio.
		/// </value>
		public string Caption_PowerToMassRatio
		{
			get
			{
				return Resources.Caption_PowerToMassRatio;
			}
		}

		/// <summary>
		/// Returns the caption of the rated rpm.
		/// </summary>
		/// <value>
		/// The caption of the rated rpm.
		/// </value>
		public string Caption_RatedRpm
		{
			get
			{
				return Resources.Caption_RatedRpm;
			}
		}

		/// <summary>
		/// Returns the caption of the rear offset.
		/// </summary>
		/// <value>
		/// The caption of the rear offset.
		/// </value>
		public string Caption_RearOffset
		{
			get
			{
				return Resources.Caption_RearOffset;
			}
		}

		/// <summary>
		/// Returns the caption of the reference wot acceleration.
		/// </summary>
		/// <value>
		/// The caption of the wot reference acceleration.
		/// </value>
		public string Caption_ReferenceWotAcceleration
		{
			get
			{
				return Resources.Caption_ReferenceWotAcceleration;
			}
		}

		/// <summary>
		/// Returns the caption of the RPM End column.
		/// </summary>
		/// <value>
		/// The caption of the RPM End.
		/// </value>
		public string Caption_RpmEndColumn
		{
			get
			{
				return TestResult.GetColumnCaptionWithUnit("RPMEnd");
			}
		}

		/// <summary>
		/// Returns the caption of the RPM Line column.
		/// </summary>
		/// <value>
		/// The caption of the RPM Line.
		/// </value>
		public string Caption_RpmMidColumn
		{
			get
			{
				return TestResult.GetColumnCaptionWithUnit("RPMLine");
			}
		}

		/// <summary>
		/// Returns the caption of the RPM Start column.
		/// </summary>
		/// <value>
		/// The caption of the RPM Start.
		/// </value>
		public string Caption_RpmStartColumn
		{
			get
			{
				return TestResult.GetColumnCaptionWithUnit("RPMStart");
			}
		}

		/// <summary>
		/// Returns the caption of the start line offset.
		/// </summary>
		/// <value>
		/// The caption of the start line offset.
		/// </value>
		public string Caption_StartlineOffset
		{
			get
			{
				return Resources.Caption_StartlineOffset;
			}
		}

		/// <summary>
		/// Returns the caption of the target vehicle speed.
		/// </summary>
		/// <value>
		/// The caption of the vehicle target speed.
		/// </value>
		public string Caption_TargetVehicleSpeed
		{
			get
			{
				return Resources.Caption_TargetVehicleSpeed;
			}
		}

		/// <summary>
		/// Returns the caption of the target wot acceleration.
		/// </summary>
		/// <value>
		/// The caption of the wot target acceleration.
		/// </value>
		public string Caption_TargetWotAcceleration
		{
			get
			{
				return Resources.Caption_TargetWotAcceleration;
			}
		}

		/// <summary>
		/// Returns the caption of the avg.
		/// </summary>
		/// <value>
		/// The caption of the avg.
		/// </value>
		public string Caption_Avg
		{
			get
			{
				return Resources.Caption_Avg;
			}
		}


		#endregion

		#region Session data

		/// <summary>
		/// Returns the background noise.
		/// </summary>
		/// <value>
		/// The background noise.
		/// </value>
		public string BackgroundNoise
		{
			get
			{
				return ((SoundDb)Session.BackgroundNoise).ToString() + " (" + FormatOptions.Instance.Sound.Units.LocalisedString() + ")";
			}
		}

		/// <summary>
		/// Returns the comments entered by a user in the Session Definition dialog.
		/// </summary>
		/// <value>
		/// The comments.
		/// </value>
		public string Comments
		{
			get
			{
				return Session.Comments;
			}
		}

		/// <summary>
		/// Returns the name of the driver.
		/// </summary>
		/// <value>
		/// The name of the driver.
		/// </value>
		public string DriverName
		{
			get
			{
				return Session.DriverName;
			}
		}

		/// <summary>
		/// Returns the capacity of the engine.
		/// </summary>
		/// <value>
		/// The volume of capacity.
		/// </value>
		public string EngineCapacity
		{
			get
			{
				return Session.EngineCapacity;
			}
		}

		/// <summary>
		/// Returns the model of the engine.
		/// </summary>
		/// <value>
		/// The model of the engine.
		/// </value>
		public string EngineModel
		{
			get
			{
				return Session.EngineModel;
			}
		}

		/// <summary>
		/// Returns the number of the engine.
		/// </summary>
		/// <value>
		/// The number of the engine.
		/// </value>
		public string EngineNumber
		{
			get
			{
				return Session.EngineNumber;
			}
		}

		/// <summary>
		/// Returns the model of the exhaust system.
		/// </summary>
		/// <value>
		/// The model of the exhaust system.
		/// </value>
		public string ExhaustModel
		{
			get
			{
				return Session.ExhaustModel;
			}
		}

		/// <summary>
		/// Returns the front offset of a vehicle.
		/// </summary>
		/// <value>
		/// The front offset.
		/// </value>
		public string FrontOffset
		{
			get
			{
				return ((DistanceMetres)Session.FrontOffset).ToString() + " (" + FormatOptions.Instance.Distance.Units.LocalisedString() + ")";
			}
		}

		/// <summary>
		/// Returns the length of a vehicle.
		/// </summary>
		/// <value>
		/// The length of a vehicle.
		/// </value>
		public string VehicleLength
		{
			get
			{
				// Vehicle length is taken as the sum of the front and rear offsets, not as a
				// separately entered length.
				return ((DistanceMetres)(Session.FrontOffset + Session.RearOffset)).ToString() + " (" + FormatOptions.Instance.Distance.Units.LocalisedString() + ")";
			}
		}

		/// <summary>
		/// Returns the front tyre size.
		/// </summary>
		/// <value>
		/// The front tyre size.
		/// </value>
		public string FrontTyreDimensions
		{
			get
			{
				return Session.FrontTyreDimensions;
			}
		}

		/// <summary>
		/// Returns the make of the front tyre.
		/// </summary>
		/// <value>
		/// The make of the front tyre.
		/// </value>
		public string FrontTyreMake
		{
			get
			{
				return Session.FrontTyreMake;
			}
		}

		/// <summary>
		/// Returns the model of the front tyre.
		/// </summary>
		/// <value>
		/// The model of the front tyre.
		/// </value>
		public string FrontTyreModel
		{
			get
			{
				return Session.FrontTyreModel;
			}
		}

		/// <summary>
		/// Returns the pressure of the front tyre.
		/// </summary>
		/// <value>
		/// The pressure of the front tyre.
		/// </value>
		public string FrontTyrePressure
		{
			get
			{
				return ((PressurePsi)Session.FrontTyrePressure).ToString() + " (" + FormatOptions.Instance.Pressure.Units.LocalisedString() + ")";
			}
		}

		/// <summary>
		/// Returns the size of front wheel.
		/// </summary>
		/// <value>
		/// The size of the front wheel.
		/// </value>
		public string FrontWheelDimensions
		{
			get
			{
				return Session.FrontWheelDimensions;
			}
		}

		/// <summary>
		/// Returns the humidity.
		/// </summary>
		/// <value>
		/// The humidty in percentage.
		/// </value>
		public string Humidity
		{
			get
			{
				return Session.Humidity.ToString("0.00") + "%";
			}
		}

		/// <summary>
		/// Returns the idle RPM.
		/// </summary>
		/// <value>
		/// The idle RPM.
		/// </value>
		public string IdleRPM
		{
			get
			{
				return Session.IdleRPM.ToString();
			}
		}

		/// <summary>
		/// Returns the kerb mass.
		/// </summary>
		/// <value>
		/// The kerb mass.
		/// </value>
		public string KerbMass
		{
			get
			{
				return ((MassKilogram)Session.KerbMass).ToString() + " (" + FormatOptions.Instance.Mass.Units.LocalisedString() + ")";
			}
		}

		/// <summary>
		/// Returns the power to mass ratio.
		/// </summary>
		/// <value>
		/// The power to mass ratio.
		/// </value>
		public string PMR
		{
			get
			{
				// Both conditions check the same value, so a null PMR gives an empty string.
				return ((Session.PMR != null) && (Session.PMR != null))? Session.PMR.Value.ToString("0.00 (W/Kg)"):string.Empty;
			}
		}

		/// <summary>
		/// Returns the power on a vehicle.
		/// </summary>
		/// <value>
		/// The power on a vehicle.
		/// </value>
		public string Power
		{
			get
			{
				return Session.Power.ToString("0.000 KW");
			}
		}

		/// <summary>
		/// Returns the rated RPM.
		/// </summary>
		/// <value>
		/// The rated engine RPM.
		/// </value>
		public string RatedEngineRPM
		{
			get
			{
				return Session.RatedEngineRPM.ToString();
			}
		}

		/// <summary>
		/// Returns the rear offset.
		/// </summary>
		/// <value>
		/// The rear offset.
		/// </value>
		public string RearOffset
		{
			get
			{
				return ((DistanceMetres)Session.RearOffset).ToString() + " (" + FormatOptions.Instance.Distance.Units.LocalisedString() + ")";
			}
		}

		/// <summary>
		/// Returns the target vehicle speed.
		/// </summary>
		/// <value>
		/// The target vehicle speed.
		/// </value>
		public string TargetVehicleSpeed
		{
			get
			{
				// The target speed is fixed at 50 km/h and is only converted for display.
				return ((SpeedKilometresPerHour)50d).ToString() + " (" + FormatOptions.Instance.Speed.Units.LocalisedString() + ")";
			}
		}

		/// <summary>
		/// Returns the min RPM start.
		/// </summary>
		/// <value>
		/// The minimum RPM start.
		/// </value>
		public string MinRPMAtStart
		{
			get
			{
				return (Session.MinRPMAtStart != null) ? Session.MinRPMAtStart.Value.ToString("0.00") : string.Empty;
			}
		}

		/// <summary>
		/// Returns the max rpm end
		/// </summary>
		/// <value>
		/// The maximum RPM at End.
		/// </value>
		public string MaxRPMAtEnd
		{
			get
			{
				return (Session.MaxRPMAtEnd != null) ? Session.MaxRPMAtEnd.Value.ToString("0.00") : string.Empty;
			}
		}

		/// <summary>
		/// Returns the reference acceleration.
		/// </summary>
		/// <value>
		/// The reference acceleration.
		/// </value>
		public string ReferenceAcceleration
		{
			get
			{
				// Concatenating the nullable formats it as AccelerationG does, in the user's unit like
				// the other acceleration figures.
				return (Session.ReferenceAcceleration != null)? Session.ReferenceAcceleration + " (" + FormatOptions.Instance.Acceleration.Units.LocalisedString() + ")":string.Empty;
			}
		}

		/// <summary>
		/// Returns the reference acceleration max.
		/// </summary>
		/// <value>
		/// The reference acceleration max.
		/// </value>
		public string ReferenceAccelerationMax
		{
			get
			{
				return (Session.ReferenceAccelerationMax != null) ? Session.ReferenceAccelerationMax + " (" + FormatOptions.Instance.Acceleration.Units.LocalisedString() + ")" : string.Empty;
			}
		}

		/// <summary>
		/// Returns the reference acceleration min.
		/// </summary>
		/// <value>
		/// The reference acceleration min.
		/// </value>
		public string ReferenceAccelerationMin
		{
			get
			{
				return (Session.ReferenceAccelerationMin != null)? Session.ReferenceAccelerationMin + " (" + FormatOptions.Instance.Acceleration.Units.LocalisedString() + ")":string.Empty;
			}
		}

		/// <summary>
		/// Returns the reference acceleration urban.
		/// </summary>
		/// <value>
		/// The reference acceleration urban.
		/// </value>
		public string ReferenceAccelerationUrban
		{
			get
			{
				return (Session.ReferenceAccelerationUrban != null) ? Session.ReferenceAccelerationUrban + " (" + FormatOptions.Instance.Acceleration.Units.LocalisedString() + ")" : string.Empty;
			}
		}

		/// <summary>
		/// Returns the start line offset.
		/// </summary>
		/// <value>
		/// The start line offset.
		/// </value>
		public string StartLineOffset
		{
			get
			{
				return ((DistanceMetres)Settings.StartLineOffset).ToString() + " (" + FormatOptions.Instance.Distance.Units.LocalisedString() + ")";
			}
		}

		/// <summary>
		/// Returns the rear tyre dimensions.
		/// </summary>
		/// <value>
		/// The rear tyre dimensions.
		/// </value>
		public string RearTyreDimensions
		{
			get
			{
				return Session.RearTyreDimensions;
			}
		}

		/// <summary>
		/// Returns the rear tyre's make.
		/// </summary>
		/// <value>
		/// The rear tyre's make.
		/// </value>
		public string RearTyreMake
		{
			get
			{
				return Session.RearTyreMake;
			}
		}

		/// <summary>
		/// Returns the rear tyre's model.
		/// </summary>
		/// <value>
		/// The rear tyre's model.
		/// </value>
		public string RearTyreModel
		{
			get
			{
				return Session.RearTyreModel;
			}
		}

		/// <summary>
		/// Returns the rear tyre's pressure.
		/// </summary>
		/// <value>
		/// The rear tyre's pressure.
		/// </value>
		public string RearTyrePressure
		{
			get
			{
				return ((PressurePsi)Session.RearTyrePressure).ToString() + " (" + FormatOptions.Instance.Pressure.Units.LocalisedString() + ")";
			}
		}

		/// <summary>
		/// Returns the size of rear wheels.
		/// </summary>
		/// <value>
		/// The size of rear wheels.
		/// </value>
		public string RearWheelDimensions
		{
			get
			{
				return Session.RearWheelDimensions;
			}
		}

		/// <summary>
		/// Returns the temperature.
		/// </summary>
		/// <value>
		/// The temperature.
		/// </value>
		public string Temperature
		{
			get
			{
				return ((TemperatureDegreeC)Session.Temperature).ToString() + " (" + FormatOptions.Instance.Temperature.Units.LocalisedString() + ")";
			}
		}

		/// <summary>
		/// Returns the date of the test.
		/// </summary>
		/// <value>
		/// The date of the test.
		/// </value>
		public string TestDate
		{
			get
			{
				return (Session.TestDate != null) ? Session.TestDate.Value.ToString("dd/MM/yyyy") : string.Empty;
			}
		}

		/// <summary>
		/// Returns the start time.
		/// </summary>
		/// <value>
		/// The start time of the session.
		/// </value>
		public string TestStartTime
		{
			get
			{
				// The start time comes from the same value as the test date; only the time part is
				// formatted.
				return (Session.TestDate != null) ? Session.TestDate.Value.ToString("HH:mm") : string.Empty;
			}
		}

		/// <summary>
		/// Returns the facility of the test.
		/// </summary>
		/// <value>
		/// The facility of the test.
		/// </value>
		public string TestFacility
		{
			get
			{
				return Session.TestFacility;
			}
		}

		/// <summary>
		/// Returns the track of the test.
		/// </summary>
		/// <value>
		/// The track of the test.
		/// </value>
		public string TestTrack
		{
			get
			{
				return Session.TestTrack;
			}
		}

		/// <summary>
		/// Returns the temperature of the track.
		/// </summary>
		/// <value>
		/// The temperature of the track.
		/// </value>
		public string TrackTemperature
		{
			get
			{
				return ((TemperatureDegreeC)Session.TrackTemperature).ToString() + " (" + FormatOptions.Instance.Temperature.Units.LocalisedString() + ")";
			}
		}

		/// <summary>
		/// Returns the model of the vehicle.
		/// </summary>
		/// <value>
		/// The model of the vehicle.
		/// </value>
		public string VehicleModel
		{
			get
			{
				return Session.VehicleModel;
			}
		}

		/// <summary>
		/// Returns the number of the vehicle.
		/// </summary>
		/// <value>
		/// The number of the vehicle.
		/// </value>
		public string VehicleNumber
		{
			get
			{
				return Session.VehicleNumber;
			}
		}

		/// <summary>
		/// Returns the weather.
		/// </summary>
		/// <value>
		/// The way the weather is.
		/// </value>
		public string Weather
		{
			get
			{
				return Session.Weather;
			}
		}

		/// <summary>
		/// Returns the AADistance for the information section.
		/// </summary>
		/// <value>
		/// The AADistance.
		/// </value>
		public string AADistance
		{
			get
			{
				// Shows the same start line offset as StartLineOffset, but read through the header
				// settings and without a unit suffix.
				return ((DistanceMetres)((R41ReportHeader)Header).Settings.StartLineOffset).ToString();
			}
		}

		/// <summary>
		/// Returns the speed of the wind in the session, truncated to two decimal places.
		/// </summary>
		/// <value>
		/// The speed the wind in the session.
		/// </value>
		public string WindSpeed
		{
			get
			{
				// Wind speed is truncated rather than rounded and is always shown in m/s whatever
				// the user's unit settings are.
				return string.Format("{0} (m/s)", TruncateToDp(Session.WindSpeed, 2));
			}
		}


		#endregion

		#region Result Properties

		/// <summary>
		/// Returns the gear of the result.
		/// </summary>
		/// <value>
		/// The gear.
		/// </value>
		public string Gear
		{
			get
			{
				return TestResult.gear;
			}
		}

		/// <summary>
		/// Returns vel at start.
		/// </summary>
		/// <value>
		/// The velocity at start.
		/// </value>
		public string VelAtStart
		{
			get
			{
				// A missing start speed gives an empty string.
				return (TestResult.velAtStart != null) ? ((SpeedKilometresPerHour)TestResult.velAtStart.Value).ToString() : string.Empty;
			}
		}

		/// <summary>
		/// Returns accel.
		/// </summary>
		/// <value>
		/// The acceleration.
		/// </value>
		public string Accel
		{
			get
			{
				return (TestResult.accel != null) ? ((AccelerationG)TestResult.accel.Value).ToString() : string.Empty;
			}
		}

        public string NoiseStatus
        {
            get
            {
                return TestResult.noise;
            }
        }

        public double? AccelInUserUnit
		{
			get
			{
				double? accelInUserUnit;
				if (TestResult.accel != null)
				{
					// Acceleration is stored in the default unit and converted to the user's unit
					// for charts and values; a missing value stays null.
					accelInUserUnit =
						AccelerationConstants.ConvertFromDefaultAccelerationUnit(TestResult.accel.Value, FormatOptions.Instance.Acceleration.Units);
				}
				else
				{
					accelInUserUnit = null;
				}
				return accelInUserUnit;
			}
		}

		public double? VelAtStartValueInUserUnit
		{
			get
			{
				double? velAtStartValueInUserUnit;
				if (TestResult.velAtStart != null)
				{
					velAtStartValueInUserUnit =
						SpeedConstants.ConvertFromDefaultSpeedUnit(TestResult.velAtStart.Value, FormatOptions.Instance.Speed.Units);
				}
				else
				{
					velAtStartValueInUserUnit = null;
				}
				return velAtStartValueInUserUnit;
			}
		}
		
		/// <summary>
		/// Returns VelAtLine.
		/// </summary>
		/// <value>
		/// Gets the speed at line crossing.
		/// </value>
		public string VelAtLine
		{
			get
			{                
				// Returns null rather than an empty string when there is no line speed.
				return (TestResult.velAtLine != null) ? string.Format("{0}", (SpeedKilometresPerHour)TestResult.velAtLine.Value) : null;
			}
		}

		public double? VelAtLineValueInUserUnit
		{
			get
			{
				double? velAtLineValueInUserUnit;
				if (TestResult.velAtLine != null)
				{
					velAtLineValueInUserUnit =
						SpeedConstants.ConvertFromDefaultSpeedUnit(TestResult.velAtLine.Value, FormatOptions.Instance.Speed.Units);
				}
				else
				{
					velAtLineValueInUserUnit = null;
				}
				return velAtLineValueInUserUnit;
			}
		}

		/// <summary>
		/// Returns Vel at end.
		/// </summary>
		/// <value>
		/// Gets the speed at End.
		/// </value>
		public string VelAtEnd
		{
			get
			{
				return (TestResult.velAtEnd != null) ? ((SpeedKilometresPerHour)TestResult.velAtEnd.Value).ToString() : string.Empty;
			}
		}

		public double? VelAtEndValueInUserUnit
		{
			get
			{				
				// A missing end speed stays null here, while VelAtEnd gives an empty string.
				return (TestResult.velAtEnd != null) ? SpeedConstants.ConvertFromDefaultSpeedUnit(TestResult.velAtEnd.Value, FormatOptions.Instance.Speed.Units) : (double?)null;
			}
		}
		/// <summary>
		/// Gets the mic1 max.
		/// </summary>
		/// <value>
		/// The mic1 max.
		/// </value>
		public double? Mic1Max
		{
			get
			{
				SoundDb? soundDb = TestResult.Mic1Max;
				// Unwraps the sound level to a plain double for the report and keeps null when
				// there was no reading.
				return (soundDb.HasValue) ? (double?)(double)soundDb.GetValueOrDefault() : null;
			}
		}

		/// <summary>
		/// Returns Mic2 max.
		/// </summary>
		/// <value>
		/// Gets the mic2 max.
		/// </value>
		public double? Mic2Max
		{
			get
			{
				SoundDb? soundDb = TestResult.Mic2Max;
				return (soundDb.HasValue) ? (double?)(double)soundDb.GetValueOrDefault() : null;
			}
		}

		/// <summary>
		/// Gets the RPM at start.
		/// </summary>
		/// <value>
		/// The RPM at start.
		/// </value>
		public int? RPMAtStart
		{
			get
			{
				double? rpmValue = TestResult.rpmAtStart;
				// The cast to int drops the fraction, so 2999.9 rpm is shown as 2999.
				return (rpmValue.HasValue) ? (int?)rpmValue.GetValueOrDefault() : null;
			}
		}

		/// <summary>
		/// Gets the RPM at line.
		/// </summary>
		/// <value>
		/// The RPM at line.
		/// </value>
		public int? RPMAtLine
		{
			get
			{
				double? rpmValue = TestResult.rpmAtLine;
				return (rpmValue.HasValue) ? (int?)rpmValue.GetValueOrDefault() : null;
			}
		}

		/// <summary>
		/// Gets the RPM at end.
		/// </summary>
		/// <value>
		/// The RPM at end.
		/// </value>
		public int? RPMAtEnd
		{
			get
			{
				double? rpmValue = TestResult.rpmAtEnd;
				return (rpmValue.HasValue) ? (int?)rpmValue.GetValueOrDefault() : null ;
			}
		}

		/// <summary>
		/// Returns the result category.
		/// </summary>
		/// <value>
		/// The result category.
		/// </value>
		public string ResultCategory
		{
			get
			{
				return TestResult.Category;
			}
		}

		/// <summary>
		/// returns the partial power factor
		/// </summary>
		/// <value>
		/// The partial power factor.
		/// </value>
		public double? PartialPowerFactor
		{
			get
			{				
				// With no urban reference acceleration there is no factor, so LUrban and the
				// steady speed colour also come out null.
				if (Session.ReferenceAccelerationUrban != null)
				{
					double targetAccel = AccelerationConstants.ConvertFromDefaultAccelerationUnit((double)Session.ReferenceAccelerationUrban, AccelerationUnit.MetresPerSecondSquared);
					// Only WOT rows of the same gear with a measured acceleration count; without
					// the Any check, Average would throw on an empty sequence.
					if(Header.ChildrenReportDataRowList.Cast<R41ReportData>().Any(c => c.ResultCategory == "WOT" && c.Gear == Gear && c.TestResult.accel != null))
					{
						// Both the averaged WOT acceleration and the urban reference are converted
						// to metres per second squared, so their ratio does not depend on the
						// user's display unit.
						double avgWotAccel = AccelerationConstants.ConvertFromDefaultAccelerationUnit(Header.ChildrenReportDataRowList.Cast<R41ReportData>().Where(c=>c.ResultCategory=="WOT" && c.Gear == Gear && c.TestResult.accel != null).Average(d => d.TestResult.accel.Value), AccelerationUnit.MetresPerSecondSquared);

						// A WOT average below the urban reference gives 0, else 1 minus the ratio;
						// e.g. reference 0.8 and average 1.6 give 1 - 0.5 = 0.5. The factor stays
						// between 0 and 1, and the guard also keeps the division away from a zero
						// average.
						return ( avgWotAccel < targetAccel )? 0:1 - (targetAccel / avgWotAccel );	
					}					
				}
				return null;
			}
		}

		/// <summary>
		/// Returns LWOT
		/// </summary>
		/// <value>
		/// The LWOT.
		/// </value>
		public double? LWOT
		{
			get
			{				
				// Each microphone average starts at 0 and keeps that value when this gear has no
				// WOT row with a reading, so the property returns 0 rather than null in that case.
				double mic1Avg = 0.0;
				double mic2Avg = 0.0;

				// The Any check comes first because Average throws on an empty sequence.
				if(Header.ChildrenReportDataRowList.Cast<R41ReportData>().Any(c=>c.ResultCategory=="WOT" && c.Gear == Gear && c.TestResult.Mic1Max != null))						
					mic1Avg = Header.ChildrenReportDataRowList.Cast<R41ReportData>().Where(c => c.ResultCategory == "WOT" && c.Gear == Gear && c.TestResult.Mic1Max != null).Average(d => (double)d.TestResult.Mic1Max.Value);

                if (Header.ChildrenReportDataRowList.Cast<R41ReportData>().Any(c => c.ResultCategory == "WOT" && c.Gear == Gear && c.TestResult.Mic2Max != null))
                    mic2Avg = Header.ChildrenReportDataRowList.Cast<R41ReportData>().Where(c => c.ResultCategory == "WOT" && c.Gear == Gear && c.TestResult.Mic2Max != null).Average(d => (double)d.TestResult.Mic2Max.Value);				

				// The louder of the two microphone averages is taken, not their mean.
				return (double?)Math.Max(mic1Avg, mic2Avg);
			}
		}

		/// <summary>
		/// Returns LCRS.
		/// </summary>
		/// <value>
		/// The LCRS.
		/// </value>
		public double? LCRS
		{
			get
			{				
				// As with LWOT, a gear with no steady speed readings yields 0, which LUrban then
				// treats as a real LCRS.
				double mic1Avg = 0.0;
				double mic2Avg = 0.0;

				if(Header.ChildrenReportDataRowList.Cast<R41ReportData>().Any(c=>c.ResultCategory=="SteadySpeed" && c.Gear == Gear && c.TestResult.Mic1Max != null))
					mic1Avg = Header.ChildrenReportDataRowList.Cast<R41ReportData>().Where(c => c.ResultCategory == "SteadySpeed" && c.Gear == Gear && c.TestResult.Mic1Max != null).Average(d => (double)d.TestResult.Mic1Max.Value);
				
				if(Header.ChildrenReportDataRowList.Cast<R41ReportData>().Any(c => c.ResultCategory == "SteadySpeed" && c.Gear == Gear &&c.TestResult.Mic2Max != null))
					mic2Avg = Header.ChildrenReportDataRowList.Cast<R41ReportData>().Where(c => c.ResultCategory == "SteadySpeed" && c.Gear == Gear && c.TestResult.Mic2Max != null).Average(d => (double)d.TestResult.Mic2Max.Value);

				return (double?) Math.Max(mic1Avg, mic2Avg);
			}
		}

		/// <summary>
		/// Returns LASEP.
		/// </summary>
		/// <value>
		/// The LASEP.
		/// </value>
		public double? LASEP
		{
			get
			{				
				// As with LWOT, a gear with no ASEP readings yields 0, which makes the ASEP
				// comparison pass.
				double mic1Avg = 0.0;
				double mic2Avg = 0.0;

				if(Header.ChildrenReportDataRowList.Cast<R41ReportData>().Any(c=>c.ResultCategory=="ASEP" && c.Gear == Gear && c.TestResult.Mic1Max != null))
					mic1Avg = Header.ChildrenReportDataRowList.Cast<R41ReportData>().Where(c => c.ResultCategory == "ASEP" && c.Gear == Gear && c.TestResult.Mic1Max != null).Average(d => (double)d.TestResult.Mic1Max.Value);

                if (Header.ChildrenReportDataRowList.Cast<R41ReportData>().Any(c => c.ResultCategory == "ASEP" && c.Gear == Gear && c.TestResult.Mic2Max != null))
                    mic2Avg = Header.ChildrenReportDataRowList.Cast<R41ReportData>().Where(c => c.ResultCategory == "ASEP" && c.Gear == Gear && c.TestResult.Mic2Max != null).Average(d => (double)d.TestResult.Mic2Max.Value);

                return (double?)Math.Max(mic1Avg, mic2Avg);
			}
		}

		/// <summary>
		/// Returns Average RPM from WOT Group.
		/// </summary>
		/// <value>
		/// The average WOT RPM.
		/// </value>
		public double? AverageWOTRPMAtMid
		{
			get
			{
				// Averages only WOT rows of this gear that have a line rpm; the Any check keeps
				// Average off an empty set and gives null instead.
				if (Header.ChildrenReportDataRowList.Cast<R41ReportData>().Any(c => c.ResultCategory == "WOT" && c.Gear == Gear && c.TestResult.rpmAtLine != null))
				{
					return Header.ChildrenReportDataRowList.Cast<R41ReportData>().Where(c => c.ResultCategory == "WOT" && c.Gear == Gear && c.TestResult.rpmAtLine != null).Average(d => d.TestResult.rpmAtLine.Value);
				}
				return null;
			}
		}

		/// <summary>
		/// Returns Average RPM from ASEP Group.
		/// </summary>
		/// <value>
		/// The average ASEP RPM.
		/// </value>
		public double? AverageAsepRPMAtMid
		{
			get
			{
				// Same rule as the WOT average, over ASEP rows of this gear.
				if (Header.ChildrenReportDataRowList.Cast<R41ReportData>().Any(c => c.ResultCategory == "ASEP" && c.Gear == Gear && c.TestResult.rpmAtLine != null))
				{
					return Header.ChildrenReportDataRowList.Cast<R41ReportData>().Where(c => c.ResultCategory == "ASEP" && c.Gear == Gear && c.TestResult.rpmAtLine != null).Average(d => d.TestResult.rpmAtLine.Value);
				}
				return null;
			}
		}

		/// <summary>
		/// Returns ASEP Limit
		/// </summary>
		/// <value>
		/// The ASEP limit.
		/// </value>
		public double? LAsepLimit
		{
			get
			{
				double? avgAsepRPM = AverageAsepRPMAtMid;
				double? avgWOTRPM = AverageWOTRPMAtMid;
				double? LWot = LWOT;				 
		
				// LWOT itself is never null, so the limit depends only on both rpm averages having
				// at least one ASEP and one WOT row with a line rpm in this gear.
				if (avgAsepRPM != null && avgWOTRPM != null && LWot != null)
				{
					// Below the WOT average rpm the limit is LWOT plus 3; otherwise it grows by
					// 0.005 per rpm of difference, e.g. LWOT 72 with ASEP 4000 and WOT 3000 rpm
					// gives 72 + 5 + 3 = 80.
					if (avgAsepRPM.Value < avgWOTRPM.Value)
						return LWot.Value + 3;
					else
						return LWot.Value + 0.005 * (avgAsepRPM.Value - avgWOTRPM.Value) + 3;
				}
				return null;
			}
		}

		/// <summary>
		/// Returns Urban Noise
		/// </summary>
		/// <value>
		/// The urban noise value.
		/// </value>
		public double? LUrban
		{
			get
			{
				double? lWot = LWOT;
				double? lCrs = LCRS;
				double? pf = PartialPowerFactor;

				// Urban noise moves from LWOT towards LCRS by the partial power factor: LWOT 72,
				// LCRS 68 and factor 0.5 give 72 - 0.5 * 4 = 70.
				return (lWot != null && lCrs != null && pf != null) ? lWot.Value - (pf.Value * (lWot - lCrs)) : null;
			}
		}

		/// <summary>
		/// Gets the noise average color.
		/// </summary>
		/// <value>
		/// The noise average color.
		/// </value>
		public string NoiseAverageColor
		{
			get
			{
				// Each category is judged on its own figure: WOT on LWOT, steady speed on LUrban
				// and ASEP on LASEP against its limit. A null result or another category gets no
				// colour.
				if (ResultCategory == "WOT")
				{
					double? lWot = LWOT;
					if (lWot != null)
					{
						// The WOT and steady speed limits pass on equal; the ASEP check below
						// needs LASEP strictly under the limit.
						return (lWot <= this.Settings.WotMaxNoise) ? "PaleGreen" : "LightCoral";
					}
				}
				else if (ResultCategory == "SteadySpeed")
				{
					double? lUrba = LUrban;
					if (lUrba != null)
					{
						return (lUrba <= this.Settings.SteadySpeedMaxNoise) ? "PaleGreen" : "LightCoral";
					}
				}
				else if (ResultCategory == "ASEP")
				{
					double? lAspLamit = LAsepLimit;
					double? lAsep = LASEP;

					if (lAspLamit != null && lAsep != null)
					{						
						// Re-reads LAsepLimit, which computes the averages a second time; the
						// value equals lAspLamit.
						return (lAsep.Value < LAsepLimit.Value) ? "PaleGreen" : "LightCoral";
					}
				}
				return null;
			}
		}

		/// <summary>
		/// Returns category order.
		/// </summary>
		/// <value>
		/// The category order.
		/// </value>
		public int CategoryOrder
		{
			get
			{
				// Sort key for the report groups: WOT, then steady speed, then ASEP, with any
				// other category last.
				if (ResultCategory == "WOT")
					return 1;
				else if (ResultCategory == "SteadySpeed")
					return 2;
				else if (ResultCategory == "ASEP")
					return 3;
				else
					return 4;
			}
		}

        public bool IsSection1Hidden
        {
            get
            {                
                return false;
            }
        }

        public bool IsSection2Hidden
        {
            get
            {
                // The conditions section is hidden only when weather is empty and every measured
                // value is exactly zero, so a genuine zero reading in all of them also hides it.
                return string.IsNullOrEmpty(this.Weather) && Session.Temperature == 0 && Session.TrackTemperature == 0
                    && Session.WindSpeed == 0 && Session.Humidity == 0 && Session.BackgroundNoise == 0;
            }
        }

        public int AccelDecimalPlaces
        {
            get
            {
                return FormatOptions.Instance.Acceleration.DecimalPlaces;
            }
        }

        public int SpeedDecimalPlaces
        {
            get
            {
                return FormatOptions.Instance.Speed.DecimalPlaces;
            }
        }

        public string AverageNoiseMaxCaption
        {
            get
            {
                if (ResultCategory == "SteadySpeed")
                {
                    return Resources.LCRS;
                }
                else if (ResultCategory == "WOT")
                {
                    return Resources.LWOT;
                }
                else if (ResultCategory == "ASEP")
                {                    
                    return Resources.LASEP;
                }
                return string.Empty;
            }
        }

        public string GroupCaption1
        {
            get
            {
                if (ResultCategory == "SteadySpeed")
                {
                    return Resources.Kp;
                }
                else if (ResultCategory == "ASEP")
                {
                    return Resources.LAsepLimit;
                }
                return null;
            }
        }

        public string GroupValue1
        {
            get
            {
                if (ResultCategory == "SteadySpeed")                
                {
                    // Only steady speed rows show the factor and only ASEP rows show the limit;
                    // other categories get empty text.
                    return PartialPowerFactor != null ? PartialPowerFactor.Value.ToString("0.00") : string.Empty;
                }
                else if(ResultCategory == "ASEP")
                {
                    return LAsepLimit != null ? LAsepLimit.Value.ToString("0.0 dBA") : string.Empty;
                }
                return string.Empty;
            }
        }

        public string GroupCaption2
        {
            get
            {
                if (ResultCategory == "SteadySpeed")
                {
                    return Resources.LUrban;
                }
                return null;
            }
        }

        public string GroupValue2
        {
            get
            {
                if (ResultCategory == "SteadySpeed")
                {
                    // The urban noise figure is shown only in steady speed rows and is formatted
                    // to one decimal with a dBA suffix.
                    return LUrban != null ? LUrban.Value.ToString("0.0 dBA") : string.Empty;
                }
                return string.Empty;
            }
        }

        public bool IsSection3Hidden
        {
            get
            {
                // The tyre section is hidden only when both axles have no make, model or size text
                // and a zero pressure.
                return string.IsNullOrEmpty(FrontTyreMake) && Session.FrontTyrePressure == 0 && string.IsNullOrEmpty(FrontTyreDimensions) && string.IsNullOrEmpty(FrontTyreModel)
                     && string.IsNullOrEmpty(RearTyreMake) && Session.RearTyrePressure == 0 && string.IsNullOrEmpty(RearTyreDimensions) && string.IsNullOrEmpty(RearTyreModel);
            }
        }

        private double TruncateToDp(double value, int decimalPlaces)
        {
            // Math.Truncate moves towards zero, so negative values are cut towards zero as well.
            double intValue = Math.Truncate(value);
            decimal multiplier = (decimal)Math.Pow(10, decimalPlaces);
            // Splitting off the integer part and using decimal for the fraction truncates without
            // rounding; e.g. 3.4567 to 2 places gives 3 + 0.45 = 3.45.
            return intValue + (double)(Math.Truncate(Convert.ToDecimal(value - intValue) * multiplier) / multiplier);
        }
    }
	#endregion
}
