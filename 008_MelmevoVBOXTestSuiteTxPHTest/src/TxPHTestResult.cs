/*
 * Turns one finished cycle result into a row of the results grid. OnResultRecieved runs the base
 * handling first. It then copies speeds, distances, durations and axle values from the CycleResult
 * into this object's fields and properties. Start, dump and end clock times are shifted by the
 * session's time-zone offset and kept non-negative. A corrected front value is computed from
 * several of those copied fields, and the start, dump and end descriptions are joined into Info.
 * FixedRegionColor and GetLateBindingPropertyValue then serve those values to the grid.
 */
using System;
using System.Windows.Media;
using Melmevo.Core;
using Melmevo.DataSource;
using Melmevo.TestConditions;
using Melmevo.TestConditions.Mining;
using Melmevo.VBOXTestSuite.PluginBase;
using Melmevo.VBOXTestSuite.PluginBase.MultipleRunsTest;
namespace Melmevo.VBOXTestSuite.TxPHTest
{
	public class TxPHTestResult : TestRunResultBase
	{
		/// <summary>
		/// Time-weighted front axle value, set in OnResultRecieved and returned by
		/// GetLateBindingPropertyValue for the name "TxPHFrontAxle", not through a column property.
		/// </summary>
		internal IntegerDataWithoutUnit? txPhFront;

		/// <summary>
		/// Time-weighted rear axle value, returned by GetLateBindingPropertyValue for the name
		/// "TxPHRearAxle".
		/// </summary>
		internal IntegerDataWithoutUnit? txPhRear;

		/// <summary>
		/// Result of CorrectedTxPH.Michelin. It is fed the front value, average cycle speed, loaded
		/// plus empty distance and start temperature.
		/// </summary>
		internal IntegerDataWithoutUnit? txtPhMichelinFront;

		/// <summary>
		/// Start, dump and end descriptions joined by "-", built at the end of OnResultRecieved.
		/// </summary>
		private string info;

		/// <summary>
		/// Clock times in seconds after the session time-zone offset is added and any negative
		/// result is moved forward by whole days.
		/// </summary>
		private TimeWithOnePlaceDecimal startTime;
		private TimeWithOnePlaceDecimal dumpTime;
		private TimeWithOnePlaceDecimal endTime;

		private TimeAlwaysInMinutes? time;

		private TimeAlwaysInMinutes? timeLoaded;

		private TimeAlwaysInMinutes? timeEmpty;

		private DistanceMetres? distance;

		private DistanceMetres distanceTravelledLoaded;

		private DistanceMetres distanceTravelledEmpty;

		private SpeedKilometresPerHour? averageCycleSpeedKmh;

		/// <summary>
		/// Internal with no column property, so it does not appear as a grid column through this
		/// class.
		/// </summary>
		internal SpeedKilometresPerHour? maxSpeedKmh;

		private SpeedKilometresPerHour? averageLoadedSpeedKmh;

		private SpeedKilometresPerHour? averageEmptySpeedKmh;

		private TemperatureDegreeC? temperature;

		[LocalizableDescription("Circuit_ColumnCaption", typeof(Properties.Resources))]
		[ResultColumn(1.0, null, false)]
		public string Info
		{
			get
			{
				return info;
			}
			set
			{
				info = value;
			}
		}

		[LocalizableDescription("StartTime", typeof(Properties.Resources))]
		[ResultColumn(2.0, null, false)]
		public TimeWithOnePlaceDecimal RunStartTime
		{
			get
			{
				return startTime;
			}
			set
			{
				startTime = value;
			}
		}

		[LocalizableDescription("DumpTime", typeof(Properties.Resources))]
		[ResultColumn(3.0, null, false)]
		public TimeWithOnePlaceDecimal DumpTime
		{
			get
			{
				return dumpTime;
			}
			set
			{
				dumpTime = value;
			}
		}

		[LocalizableDescription("EndTime", typeof(Properties.Resources))]
		[ResultColumn(4.0, null, false)]
		public TimeWithOnePlaceDecimal RunEndTime
		{
			get
			{
				return endTime;
			}
			set
			{
				endTime = value;
			}
		}

		[ResultColumn(5.0, null, false)]
		[LocalizableDescription("Time", typeof(Melmevo.VBOXTestSuite.PluginBase.Properties.Resources))]
		public TimeAlwaysInMinutes? Time
		{
			get
			{
				return time;
			}
			set
			{
				// Compares as nullable doubles: equal only when both are null or both hold the
				// same value. Only a change stores the value and raises PropertyChanged, unlike
				// the plain setters that never notify.
				double? oldTime = (double?)time;
				double? newTime = (double?)value;
				if (!(((oldTime.GetValueOrDefault() == newTime.GetValueOrDefault()) & (oldTime != null == (newTime != null))) != default(bool)))
				{
					time = value;
					OnPropertyChanged("Time");
				}
			}
		}

		[ResultColumn(6.0, null, false)]
		[LocalizableDescription("TimeLoaded", typeof(Properties.Resources))]
		public TimeAlwaysInMinutes? TimeLoaded
		{
			get
			{
				return timeLoaded;
			}
			set
			{
				timeLoaded = value;
			}
		}

		[ResultColumn(7.0, null, false)]
		[LocalizableDescription("TimeEmpty", typeof(Properties.Resources))]
		public TimeAlwaysInMinutes? TimeEmpty
		{
			get
			{
				return timeEmpty;
			}
			set
			{
				timeEmpty = value;
			}
		}

		[ResultColumn(8.0, TestResultColumnContent.DistanceTravelled, null, false)]
		[LocalizableDescription("Distance_ColumnCaption", typeof(Properties.Resources))]
		public DistanceMetres? Distance
		{
			get
			{
				return distance;
			}
			set
			{
				// Same change test as Time, so assigning an equal or still-null distance raises no
				// notification.
				double? oldDistance = (double?)distance;
				double? newDistance = (double?)value;
				if (!(((oldDistance.GetValueOrDefault() == newDistance.GetValueOrDefault()) & (oldDistance != null == (newDistance != null))) != default(bool)))
				{
					distance = value;
					OnPropertyChanged("Distance");
				}
			}
		}

		[LocalizableDescription("DistanceTravelledLoaded", typeof(Properties.Resources))]
		[ResultColumn(9.0, null, false)]
		public DistanceMetres DistanceTravelledLoaded
		{
			get
			{
				return distanceTravelledLoaded;
			}
			set
			{
				distanceTravelledLoaded = value;
			}
		}

		[LocalizableDescription("DistanceTravelledEmpty", typeof(Properties.Resources))]
		[ResultColumn(10.0, null, false)]
		public DistanceMetres DistanceTravelledEmpty
		{
			get
			{
				return distanceTravelledEmpty;
			}
			set
			{
				distanceTravelledEmpty = value;
			}
		}

		[LocalizableDescription("AverageCycleSpeed", typeof(Properties.Resources))]
		[ResultColumn(11.0, null, false)]
		public SpeedKilometresPerHour? AverageCycleSpeedKmh
		{
			get
			{
				return averageCycleSpeedKmh;
			}
			set
			{
				averageCycleSpeedKmh = value;
			}
		}

		[LocalizableDescription("AverageLoadedSpeed", typeof(Properties.Resources))]
		[ResultColumn(12.0, null, false)]
		public SpeedKilometresPerHour? AverageLoadedSpeedKmh
		{
			get
			{
				return averageLoadedSpeedKmh;
			}
			set
			{
				averageLoadedSpeedKmh = value;
			}
		}

		[LocalizableDescription("AverageEmptySpeed", typeof(Properties.Resources))]
		[ResultColumn(13.0, null, false)]
		public SpeedKilometresPerHour? AverageEmptySpeedKmh
		{
			get
			{
				return averageEmptySpeedKmh;
			}
			set
			{
				averageEmptySpeedKmh = value;
			}
		}

		[ResultColumn(16.0, null, false)]
		[LocalizableDescription("Temperature_ColumnCaption", typeof(Properties.Resources))]
		public TemperatureDegreeC? Temperature
		{
			get
			{
				return temperature;
			}
			set
			{
				temperature = value;
			}
		}

		internal ResultGridAreaViewModel ParentGrid => parent;

		protected override Color? FixedRegionColor
		{
			get
			{
				Color rowColor;
				// Runs that are not complete get no fixed colour. Complete runs alternate, with
				// odd run numbers light grey and even ones light yellow; for example, run 3 is
				// grey and run 4 yellow.
				if (base.RunComplete)
				{
					if (base.Run % 2 == 1)
					{
						rowColor = Colors.LightGray;
						return rowColor;
					}
					rowColor = Colors.LightYellow;
					return rowColor;
				}
				return null;
			}
		}

		protected override object GetLateBindingPropertyValue(string property_name)
		{
			// Names other than the two axle names fall through to the base lookup.
			if (!(property_name == "TxPHFrontAxle"))
			{
				if (property_name == "TxPHRearAxle")
				{
					return txPhRear;
				}
				return base.GetLateBindingPropertyValue(property_name);
			}
			return txPhFront;
		}

		protected override void OnResultRecieved(ITestSetup setup, ITestResult result)
		{
			// The base call runs before this.result is read below.
			base.OnResultRecieved(setup, result);
			// Direct cast, so session data of any other type throws InvalidCastException.
			TxPHSessionData txPHSessionData = (TxPHSessionData)parent.SessionData;
			if (this.result != null)
			{
				Time = new TimeAlwaysInMinutes?((TimeAlwaysInMinutes)(double)base.TestTime.Value);
				AverageCycleSpeedKmh = ((CycleResult)(object)this.result).AverageSpeedKmh;
				AverageLoadedSpeedKmh = ((CycleResult)(object)this.result).LoadedAverageSpeedKmh;
				AverageEmptySpeedKmh = ((CycleResult)(object)this.result).EmptyAverageSpeedKmh;
				maxSpeedKmh = ((CycleResult)(object)this.result).MaximumCycleSpeedKmh;
				DistanceTravelledEmpty = ((CycleResult)(object)this.result).DistanceTravelledEmpty;
				DistanceTravelledLoaded = ((CycleResult)(object)this.result).DistanceTravelledLoaded;
				// A missing time-zone offset counts as zero seconds.
				double startTimeSeconds = (double)this.result.StartTime + ((!txPHSessionData.TimeZoneOffSetInSeconds.HasValue) ? 0.0 : txPHSessionData.TimeZoneOffSetInSeconds.Value);
				double endTimeSeconds = (double)this.result.EndTime + ((!txPHSessionData.TimeZoneOffSetInSeconds.HasValue) ? 0.0 : txPHSessionData.TimeZoneOffSetInSeconds.Value);
				double dumpTimeSeconds = (double)((CycleResult)(object)this.result).DumpTime + ((!txPHSessionData.TimeZoneOffSetInSeconds.HasValue) ? 0.0 : txPHSessionData.TimeZoneOffSetInSeconds.Value);
				// Adds just enough whole days to reach zero or above. Example: -3600 gives
				// ceil(3600/86400) = 1 day, so 86400 - 3600 = 82800. Also, -90000 gives ceil(1.04)
				// = 2 days, so 172800 - 90000 = 82800. Values of a day or more are left unchanged.
				if (startTimeSeconds < 0.0)
				{
					double startWholeDays = Math.Ceiling(Math.Abs(startTimeSeconds / 86400.0));
					startTimeSeconds = 86400.0 * startWholeDays + startTimeSeconds;
				}
				// Same day wrap for the end time.
				if (endTimeSeconds < 0.0)
				{
					double endWholeDays = Math.Ceiling(Math.Abs(endTimeSeconds / 86400.0));
					endTimeSeconds = 86400.0 * endWholeDays + endTimeSeconds;
				}
				// Same day wrap for the dump time.
				if (dumpTimeSeconds < 0.0)
				{
					double dumpWholeDays = Math.Ceiling(Math.Abs(dumpTimeSeconds / 86400.0));
					dumpTimeSeconds = 86400.0 * dumpWholeDays + dumpTimeSeconds;
				}
				// Set only after all three times are shifted and wrapped, so the columns show the
				// adjusted seconds.
				RunStartTime = (TimeWithOnePlaceDecimal)startTimeSeconds;
				RunEndTime = (TimeWithOnePlaceDecimal)endTimeSeconds;
				DumpTime = (TimeWithOnePlaceDecimal)dumpTimeSeconds;
				TimeEmpty = new TimeAlwaysInMinutes?((TimeAlwaysInMinutes)(double)((CycleResult)(object)this.result).TimeEmpty);
				TimeLoaded = new TimeAlwaysInMinutes?((TimeAlwaysInMinutes)(double)((CycleResult)(object)this.result).TimeLoaded);
				txPhFront = (IntegerDataWithoutUnit)((CycleResult)(object)this.result).TxPH.FrontAxle.TimeWeighted;
				txPhRear = (IntegerDataWithoutUnit)((CycleResult)(object)this.result).TxPH.RearAxle.TimeWeighted;
				// Uses the front axle value and AverageCycleSpeedKmh set just above. The distance
				// is loaded plus empty distance. The run number, raw result start time and the
				// plugin's LogCsv setting are passed along too. Because of this, it must stay
				// after the assignments it reads.
				txtPhMichelinFront = (IntegerDataWithoutUnit)CorrectedTxPH.Michelin((double)txPhFront.Value, (double)AverageCycleSpeedKmh.Value, (double)DistanceTravelledLoaded + (double)DistanceTravelledEmpty, ((CycleResult)(object)this.result).AmbientTemperatureAtCycleStartDegreesC, "Front", base.Run, ((CycleResult)(object)this.result).StartTime, ((TxPHTestSettings)((PluginViewModelBase)parent.Parent).MySetting).LogCsv);
				// Writes the field directly; the Temperature setter would do the same, since it
				// raises no notification either.
				temperature = (TemperatureDegreeC)((CycleResult)(object)this.result).AmbientTemperatureAtCycleStartDegreesC;
				// Each non-empty description is appended with a trailing "-".
				string descriptions = string.Empty;
				if (!string.IsNullOrEmpty(((CycleResult)(object)this.result).StartOfTest.Description))
				{
					descriptions = descriptions + ((CycleResult)(object)this.result).StartOfTest.Description + "-";
				}
				if (!string.IsNullOrEmpty(((CycleResult)(object)this.result).DumpInformation.Description))
				{
					descriptions = descriptions + ((CycleResult)(object)this.result).DumpInformation.Description + "-";
				}
				if (!string.IsNullOrEmpty(((CycleResult)(object)this.result).EndOfTest.Description))
				{
					descriptions = descriptions + ((CycleResult)(object)this.result).EndOfTest.Description + "-";
				}
				// Drops the final dash. For example, "A" and "C" with an empty dump description
				// give "A-C-", which becomes "A-C". All-empty descriptions leave Info empty.
				if (!string.IsNullOrEmpty(descriptions))
				{
					descriptions = descriptions.Substring(0, descriptions.Length - 1);
				}
				Info = descriptions;
			}
		}
	}
}
