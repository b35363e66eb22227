using System;
using System.Collections.Generic;
using System.Windows.Media;
using Melmevo.Core;
using Melmevo.DataSource;
using Melmevo.VBOXTestSuite.PluginBase;
using Melmevo.VBOXTestSuite.PluginBase.Settings;

using Properties = Melmevo.VBOXTestSuite.R79Test.Properties;

namespace Melmevo.VBOXTestSuite.R79Test.LaneKeep
{
	/// <summary>
	/// The settings class for the R79 Lane Keep test.
	/// </summary>
	[System.Runtime.Serialization.DataContract]
	public class R79LaneKeepSettings : R79SettingsBase
	{
		#region Constant Declarations

		#region StartOfTestGateKey
		/// <summary>
		/// Gets the start of test gate key.
		/// </summary>
		internal const string StartOfTestGateKey = "StartOfTestGate";
		#endregion

		#region StartOfCurveGateKey
		/// <summary>
		/// Gets the start of curve gate key.
		/// </summary>
		internal const string StartOfCurveGateKey = "StartOfCurveGate";
		#endregion

		#region EndOfTestGateKey
		/// <summary>
		/// Gets the end of test gate key.
		/// </summary>
		internal const string EndOfTestGateKey = "EndOfTestGate";
		#endregion

		#region Defaults
		/// <summary>
		/// Gets the default minimum test speed.
		/// </summary>
		private const double DefaultVsmin = 10d;

		/// <summary>
		/// Gets the default maximum test speed.
		/// </summary>
		private const double DefaultVsmax = 60d;

		/// <summary>
		/// Gets the default maximum lateral acceleration.
		/// </summary>
		private const double DefaultAysmax = 3;
		#endregion

		#endregion

		#region Private Members

		/// <summary>
		/// Speeds are held in km/h, and the public Vsmin/Vsmax convert from that unit on read. A
		/// null field falls back to the defaults of 10 and 60.
		/// </summary>
		private SpeedKilometresPerHour? vsmin = (SpeedKilometresPerHour)DefaultVsmin;

		private SpeedKilometresPerHour? vsmax = (SpeedKilometresPerHour)DefaultVsmax;

		/// <summary>
		/// Only aysmax is a serialized field. The derived 78/80/90/92 values are not stored, and
		/// are rebuilt by UpdateAYsmaxValues in Initialise and whenever AYsmax changes.
		/// </summary>
		[System.Runtime.Serialization.DataMember]
		private double? aysmax = DefaultAysmax;

		/// <summary>
		/// These initial values equal the default aysmax of 3 times 0.78, 0.8, 0.9 and 0.92, so
		/// they stay consistent before UpdateAYsmaxValues first runs.
		/// </summary>
		private double? aysmax78 = 2.34;
		private double? aysmax80 = 2.4;
		private double? aysmax90 = 2.7;
		private double? aysmax92 = 2.76;
		#endregion

		/// <summary>
		/// Gets the default gates to be captured.
		/// </summary>
		/// <value>The default gates to be captured.</value>
		protected override IEnumerable<GateInfo> GatesToBeCaptured
		{
			get
			{
				yield return new GateInfo(StartOfTestGateKey, Properties.Resources.Settings_StartOfTestGateCaption, true, Colors.Green, true, GateInfo.GateType.BeaconAndLine);
				yield return new GateInfo(StartOfCurveGateKey, Properties.Resources.Settings_StartOfCurveGateCaption, true, Colors.Blue, true, GateInfo.GateType.BeaconAndLine);
				// The end gate is a beacon only, with no line, and Initialise excludes it at run
				// level.
				yield return new GateInfo(EndOfTestGateKey, Properties.Resources.Settings_EndOfTestGateCaption, true, Colors.Red, true, GateInfo.GateType.Beacon);
			}
		}

		/// <summary>
		/// Gets the heading with parameters.
		/// </summary>
		/// <value>The heading.</value>
		protected override HeadingTitle HeadingWithParameters { get; }

		#region Public Properties

		/// <summary>
		/// Gets or sets the lateral acceleration threshold.
		/// </summary>
		/// <value>
		/// The lateral acceleration threshold.
		/// </value>
		public double? AYsmax
		{
			get
			{
				return aysmax ?? DefaultAysmax;
			}
			set
			{
				// A null on either side is compared as the default 3, so setting null when the
				// value is already 3 does nothing.
				if (Maths.Compare(aysmax ?? DefaultAysmax, value ?? DefaultAysmax) == ValueIs.Equal)
				{
					return;
				}

				aysmax = value;
				// The derived thresholds must be recalculated before the notifications below, or
				// listeners would read stale values.
				UpdateAYsmaxValues();
				OnPropertyChanged(nameof(AYsmax));
				OnPropertyChanged(nameof(AYsmax78));
				OnPropertyChanged(nameof(AYsmax80));
				OnPropertyChanged(nameof(AYsmax90));
				OnPropertyChanged(nameof(AYsmax92));
			}
		}


		/// <summary>
		/// Gets or sets the minimum test speed.
		/// </summary>
		/// <value>
		/// The minimum test speed.
		/// </value>
		[System.Runtime.Serialization.DataMember]
		public double Vsmin
		{
			get
			{
				return SpeedConstants.ConvertFromDefaultSpeedUnit((double)(vsmin ?? (SpeedKilometresPerHour)DefaultVsmin), SpeedUnit.KilometresPerHour);
			}
			set
			{
				// The getter converts to km/h itself, so a value read and then written back stays
				// in km/h, the unit it is stored in.
				if (Maths.Compare((double)(vsmin ?? (SpeedKilometresPerHour)DefaultVsmin), value) == ValueIs.Equal)
				{
					return;
				}
				vsmin = (SpeedKilometresPerHour)value;
				OnPropertyChanged("Vsmin");
			}
		}

		/// <summary>
		/// Gets or sets the maximum test speed.
		/// </summary>
		/// <value>
		/// The maximum test speed.
		/// </value>
		[System.Runtime.Serialization.DataMember]
		public double Vsmax
		{
			get
			{
				return SpeedConstants.ConvertFromDefaultSpeedUnit((double)(vsmax ?? (SpeedKilometresPerHour)DefaultVsmax), SpeedUnit.KilometresPerHour);
			}
			set
			{
				if (Maths.Compare((double)(vsmax ?? (SpeedKilometresPerHour)DefaultVsmax), value) == ValueIs.Equal)
				{
					return;
				}
				vsmax = (SpeedKilometresPerHour)value;
				OnPropertyChanged("Vsmax");
			}
		}

		/// <summary>
		/// Gets the lateral acceleration Lower Threshold; This is 78% of AYmax, this should be in G units and will be converted to the system units.
		/// </summary>
		public double AYsmax78 => aysmax78 ?? 2.34;

		/// <summary>
		/// Gets the lateral acceleration Lower Threshold; This is 80% of AYmax, this should be in G units and will be converted to the system units.
		/// </summary>
		/// <value>
		/// The aysmax80.
		/// </value>
		public double AYsmax80 => aysmax80 ?? 2.4000000000000004;

		/// <summary>
		/// Gets the lateral acceleration Upper threshold; This is 90% of AYmax, this should be in G units and will be converted to the system units.
		/// </summary>
		public double AYsmax90 => aysmax90 ?? 2.7;

		/// <summary>
		/// Gets the lateral acceleration Upper threshold; This is 92% of AYmax, this should be in G units and will be converted to the system units.
		/// </summary>
		public double AYsmax92 => aysmax92 ?? 2.7600000000000002;
		#endregion

		/// <summary>
		/// Initialises this instance.
		/// </summary>
		protected override void Initialise()
		{
			base.Initialise();
			UpdateAYsmaxValues();

			// The end-of-test gate is left out of per-run gates, so a run spans the start gates up
			// to the curve.
			GatesToExcludeAtRunLevel = new List<string> { EndOfTestGateKey };
		}

		#region Private Methods

		private void UpdateAYsmaxValues()
		{
			// If aysmax is null, the factor is applied to the default 3. With
			// aysmax 3 the results are 2.34, 2.4, 2.7 and 2.76, each rounded to 3 decimals.
			aysmax78 = Math.Round((aysmax ?? DefaultAysmax) * 0.78, 3, MidpointRounding.AwayFromZero);
			aysmax80 = Math.Round((aysmax ?? DefaultAysmax) * 0.8, 3, MidpointRounding.AwayFromZero);
			aysmax90 = Math.Round((aysmax ?? DefaultAysmax) * 0.9, 3, MidpointRounding.AwayFromZero);
			aysmax92 = Math.Round((aysmax ?? DefaultAysmax) * 0.92, 3, MidpointRounding.AwayFromZero);
		}

		#endregion
	}
}
