/*
 * Stores orbit settings and converts them into an OrbitalTrajectory. In simple mode only height
 * and inclination are used. In advanced mode GetKeplerianElements resolves each paired input to
 * one value through its mode field and the static converters, then builds Keplerian elements:
 * epoch as a date-time or as year plus fractional day, orbit size as semi-major axis or
 * revolutions per day, and ascending node referenced to the epoch or to J2000. Angles are held in
 * degrees and turned into radians only when passed on. Fields are readonly and set once by a
 * constructor; OptOut serialization writes the public properties, which the JsonConstructor reads
 * back by name.
 */
namespace Melmevo.SatGen.Core
{
	using System;
	using Newtonsoft.Json;
	using Melmevo.DataTypes;
	using Melmevo.Geodetics;
	using Melmevo.Gnss.SatGen;

	/// <summary>
	/// Stores orbital trajectory parameters.
	/// </summary>
	[JsonObject(MemberSerialization.OptOut)]
	public class OrbitalTrajectoryParameters
	{
		/// <summary>
		/// Selects between the simple height-and-inclination orbit and the full Keplerian elements
		/// in GetTrajectory.
		/// </summary>
		private readonly bool advancedMode;
		private readonly double height;
		private readonly double inclination;
		/// <summary>
		/// The epoch is held two ways; epochMode decides whether epoch or the epochYear and
		/// epochFractionalDay pair is read.
		/// </summary>
		private readonly DateTime epoch;
		private readonly int epochYear;
		private readonly double epochFractionalDay;
		private readonly OrbitalTrajectoryEpochMode epochMode;
		private readonly double eccentricity;
		/// <summary>
		/// Alternative size inputs; metricMode decides which one GetKeplerianElements reads.
		/// </summary>
		private readonly double semiMajorAxis;
		private readonly double revolutionsPerDay;
		private readonly OrbitalTrajectoryMetricMode metricMode;
		/// <summary>
		/// Ascending node in degrees, referenced either to the epoch or to J2000;
		/// longitudeOfAscendingNodeMode decides which one is read.
		/// </summary>
		private readonly double longitudeOfAscendingNodeEpoch;
		private readonly double longitudeOfAscendingNodeJ2000;
		private readonly OrbitalTrajectoryLongitudeOfAscendingNodeMode longitudeOfAscendingNodeMode;
		/// <summary>
		/// Degrees, like inclination; both are converted to radians in GetKeplerianElements.
		/// </summary>
		private readonly double argumentOfPerigee;
		private readonly double meanAnomaly;

		/// <summary>
		/// Initialises a new instance of the <see cref="OrbitalTrajectoryParameters"/> class.
		/// </summary>
		/// <param name="scenario">The <see cref="Scenario"/> instance to pull initial parameter defaults from.</param>
		public OrbitalTrajectoryParameters(Scenario scenario)
		{
			// Fills in simple-mode defaults and takes the epoch from the scenario's simulation
			// time. epochYear, epochFractionalDay, revolutionsPerDay and
			// longitudeOfAscendingNodeJ2000 stay at zero. They go unread because the modes chosen
			// here (DateTime, SemiMajorAxis, Epoch) make GetKeplerianElements read the other
			// member of each pair.
			this.advancedMode = false;
			this.height = 763;
			this.inclination = 97.4;
			this.epoch = scenario.SimulationTime;
			this.epochMode = OrbitalTrajectoryEpochMode.DateTime;
			this.eccentricity = 0.001519;
			this.semiMajorAxis = 7250.647;
			this.metricMode = OrbitalTrajectoryMetricMode.SemiMajorAxis;
			this.inclination = 97.4;
			this.longitudeOfAscendingNodeEpoch = 13.5204;
			this.longitudeOfAscendingNodeMode = OrbitalTrajectoryLongitudeOfAscendingNodeMode.Epoch;
			this.argumentOfPerigee = 25.0143;
			this.meanAnomaly = 335.0916;
		}

		/// <summary>
		/// Initialises a new instance of the <see cref="OrbitalTrajectoryParameters"/> class.
		/// </summary>
		/// <param name="advancedMode">Whether user has checked advanced options or not.</param>
		/// <param name="height">The orbital height.</param>
		/// <param name="inclination">The orbital inclination.</param>
		/// <param name="epoch">The epoch as a <see cref="DateTime"/>.</param>
		/// <param name="epochYear">The year of the epoch as a <see cref="int"/>.</param>
		/// <param name="epochFractionalDay">The day of the epoch as a <see cref="double"/>.</param>
		/// <param name="epochMode">The <see cref="OrbitalTrajectoryEpochMode"/>.</param>
		/// <param name="eccentricity">The orbital eccentricity.</param>
		/// <param name="semiMajorAxis">The semi-major axis.</param>
		/// <param name="revolutionsPerDay">The revolutions per day.</param>
		/// <param name="metricMode">The <see cref="OrbitalTrajectoryMetricMode"/>.</param>
		/// <param name="longitudeOfAscendingNodeEpoch">The longitude of the ascending node from epoch.</param>
		/// <param name="longitudeOfAscendingNodeJ2000">The longitude of the ascending node from J2000.</param>
		/// <param name="longitudeOfAscendingNodeMode">The <see cref="OrbitalTrajectoryLongitudeOfAscendingNodeMode"/>.</param>
		/// <param name="argumentOfPerigee">The argument of perigee.</param>
		/// <param name="meanAnomaly">The mean anomaly.</param>
		[JsonConstructor]
		public OrbitalTrajectoryParameters(
			bool advancedMode,
			double height,
			double inclination,
			DateTime epoch,
			int epochYear,
			double epochFractionalDay,
			OrbitalTrajectoryEpochMode epochMode,
			double eccentricity,
			double semiMajorAxis,
			double revolutionsPerDay,
			OrbitalTrajectoryMetricMode metricMode,
			double longitudeOfAscendingNodeEpoch,
			double longitudeOfAscendingNodeJ2000,
			OrbitalTrajectoryLongitudeOfAscendingNodeMode longitudeOfAscendingNodeMode,
			double argumentOfPerigee,
			double meanAnomaly)
		{
			// Parameter names match the serialized property names, which is how Newtonsoft.Json
			// pairs JSON values with constructor arguments. Renaming one stops saved values
			// loading into it.
			this.advancedMode = advancedMode;
			this.height = height;
			this.inclination = inclination;
			this.epoch = epoch;
			this.epochYear = epochYear;
			this.epochFractionalDay = epochFractionalDay;
			this.epochMode = epochMode;
			this.eccentricity = eccentricity;
			this.semiMajorAxis = semiMajorAxis;
			this.revolutionsPerDay = revolutionsPerDay;
			this.metricMode = metricMode;
			this.longitudeOfAscendingNodeEpoch = longitudeOfAscendingNodeEpoch;
			this.longitudeOfAscendingNodeJ2000 = longitudeOfAscendingNodeJ2000;
			this.longitudeOfAscendingNodeMode = longitudeOfAscendingNodeMode;
			this.argumentOfPerigee = argumentOfPerigee;
			this.meanAnomaly = meanAnomaly;
		}

		/// <summary>
		/// Gets a value indicating whether user has checked advanced options or not.
		/// </summary>
		public bool AdvancedMode => this.advancedMode;

		/// <summary>
		/// Gets the orbital height.
		/// </summary>
		public double Height => this.height;

		/// <summary>
		/// Gets the orbital inclination.
		/// </summary>
		public double Inclination => this.inclination;

		/// <summary>
		/// Gets the epoch as a <see cref="DateTime"/>.
		/// </summary>
		public DateTime Epoch => this.epoch;

		/// <summary>
		/// Gets the year of the epoch as a <see cref="int"/>.
		/// </summary>
		public int EpochYear => this.epochYear;

		/// <summary>
		/// Gets the day of the epoch as a <see cref="double"/>.
		/// </summary>
		public double EpochFractionalDay => this.epochFractionalDay;

		/// <summary>
		/// Gets the <see cref="OrbitalTrajectoryEpochMode"/>.
		/// </summary>
		public OrbitalTrajectoryEpochMode EpochMode => this.epochMode;

		/// <summary>
		/// Gets the orbital eccentricity.
		/// </summary>
		public double Eccentricity => this.eccentricity;

		/// <summary>
		/// Gets the semi-major axis.
		/// </summary>
		public double SemiMajorAxis => this.semiMajorAxis;

		/// <summary>
		/// Gets the revolutions per day.
		/// </summary>
		public double RevolutionsPerDay => this.revolutionsPerDay;

		/// <summary>
		/// Gets the <see cref="OrbitalTrajectoryMetricMode"/>.
		/// </summary>
		public OrbitalTrajectoryMetricMode MetricMode => this.metricMode;

		/// <summary>
		/// Gets the longitude of the ascending node from epoch.
		/// </summary>
		public double LongitudeOfAscendingNodeEpoch => this.longitudeOfAscendingNodeEpoch;

		/// <summary>
		/// Gets the longitude of the ascending node from J2000.
		/// </summary>
		public double LongitudeOfAscendingNodeJ2000 => this.longitudeOfAscendingNodeJ2000;

		/// <summary>
		/// Gets the <see cref="OrbitalTrajectoryLongitudeOfAscendingNodeMode"/>.
		/// </summary>
		public OrbitalTrajectoryLongitudeOfAscendingNodeMode LongitudeOfAscendingNodeMode => this.longitudeOfAscendingNodeMode;

		/// <summary>
		/// Gets the argument of perigee.
		/// </summary>
		public double ArgumentOfPerigee => this.argumentOfPerigee;

		/// <summary>
		/// Gets the mean anomaly.
		/// </summary>
		public double MeanAnomaly => this.meanAnomaly;

		/// <summary>
		/// Gets the orbital trajectory based upon the parameters stored within this instance.
		/// </summary>
		/// <param name="startTime">The start time stamp.</param>
		/// <param name="duration">The duration of the simulation.</param>
		/// <returns>The orbital trajectory.</returns>
		public OrbitalTrajectory GetTrajectory(GnssTime startTime, GnssTimeSpan duration)
		{
			// Only simple mode uses this height-derived rate and the inclination in radians. The
			// advanced branch takes its inclination separately from GetKeplerianElements and
			// ignores height.
			var orbitalRotationalRate = this.Height * 350.7;
			var inclination = this.Inclination.ToRadians();
			if (!this.AdvancedMode)
			{
				// Both branches build the trajectory over the same interval, starting at startTime
				// and lasting duration.
				return new(new(startTime, duration), orbitalRotationalRate, inclination);
			}
			else
			{
				// The advanced branch can throw NotImplementedException from GetKeplerianElements
				// if a mode field holds an unhandled value.
				return new(new(startTime, duration), this.GetKeplerianElements());
			}
		}

		/// <summary>
		/// Gets the <see cref="KeplerianElements"/> that represent the parameters stored within this instance.
		/// </summary>
		/// <returns>The <see cref="KeplerianElements"/> that represent the parameters stored within this instance.</returns>
		/// <exception cref="NotImplementedException">Following enum values are unimplementable.</exception>
		public KeplerianElements GetKeplerianElements()
		{
			// The epoch is resolved first because the J2000 ascending-node conversion below needs
			// it.
			GnssTime epoch;
			switch (this.EpochMode)
			{
				case OrbitalTrajectoryEpochMode.DateTime:
					epoch = GnssTime.FromUtc(this.Epoch);
					break;
				case OrbitalTrajectoryEpochMode.Fractional:
					// In fractional mode the year and 1-based day of year are turned into a time
					// through ConvertToEpochDateTimeMode.
					epoch = ConvertToEpochDateTimeMode(this.EpochYear, this.EpochFractionalDay);
					break;
				default:
					// Any mode value with no case here throws, so a new mode must be added to each
					// of these switches.
					throw new NotImplementedException();
			}

			double semiMajorAxis;
			switch (this.MetricMode)
			{
				case OrbitalTrajectoryMetricMode.SemiMajorAxis:
					semiMajorAxis = this.SemiMajorAxis;
					break;
				case OrbitalTrajectoryMetricMode.RevolutionsPerDay:
					// KeplerianElements always receives a semi-major axis, so a
					// revolutions-per-day input is converted first.
					semiMajorAxis = ConvertToMetricMode(this.RevolutionsPerDay, OrbitalTrajectoryMetricMode.RevolutionsPerDay, OrbitalTrajectoryMetricMode.SemiMajorAxis);
					break;
				default:
					throw new NotImplementedException();
			}

			double longitudeOfAscendingNodeEpoch;
			switch (this.LongitudeOfAscendingNodeMode)
			{
				case OrbitalTrajectoryLongitudeOfAscendingNodeMode.Epoch:
					longitudeOfAscendingNodeEpoch = this.LongitudeOfAscendingNodeEpoch;
					break;
				case OrbitalTrajectoryLongitudeOfAscendingNodeMode.J2000:
					// The J2000 value goes to radians for the converter, and the result comes back
					// to degrees. That way the single ToRadians at the return treats both branches
					// alike.
					longitudeOfAscendingNodeEpoch = ConvertToLongitudeOfAscendingNodeMode(this.LongitudeOfAscendingNodeJ2000.ToRadians(), OrbitalTrajectoryLongitudeOfAscendingNodeMode.J2000, OrbitalTrajectoryLongitudeOfAscendingNodeMode.Epoch, epoch).ToDegrees();
					break;
				default:
					throw new NotImplementedException();
			}

			// Every angle is converted from degrees to radians here; eccentricity and semi-major
			// axis pass through unchanged.
			return new(epoch, this.Eccentricity, semiMajorAxis, this.Inclination.ToRadians(), longitudeOfAscendingNodeEpoch.ToRadians(), this.ArgumentOfPerigee.ToRadians(), this.MeanAnomaly.ToRadians());
		}

		/// <summary>
		/// Converts a <see cref="GnssTime"/> instance to an epoch represented by a year and float pair.
		/// </summary>
		/// <param name="epoch">The epoch to convert.</param>
		/// <returns>A tuple containing the year and float representing the day of the epoch.</returns>
		public static (int EpochYear, double EpochFractionalDay) ConvertToEpochFractionalMode(GnssTime epoch)
		{
			// The year is taken from the epoch expressed in UTC, and the start of that year is the
			// reference for the day count.
			var epochYear = epoch.UtcTime(default).Year;
			// Day numbering starts at 1: an epoch exactly 40 days into its year gives 41. This is
			// the inverse of ConvertToEpochDateTimeMode, which subtracts 1 before adding the days.
			var epochFractionalDay = (epoch - GnssTime.FromUtc(new(epochYear, 1, 1), default)).Days + 1;
			return (epochYear, epochFractionalDay);
		}

		/// <summary>
		/// Converts an epoch represented by a year and float pair to a <see cref="GnssTime"/> instance.
		/// </summary>
		/// <param name="epochYear">The year of the epoch.</param>
		/// <param name="epochFractionalDay">The fractional day of the epoch.</param>
		/// <returns>The epoch as a <see cref="GnssTime"/> instance.</returns>
		public static GnssTime ConvertToEpochDateTimeMode(int epochYear, double epochFractionalDay) => GnssTime.FromUtc(new(epochYear, 1, 1), default) + GnssTimeSpan.FromDays(epochFractionalDay - 1);

		/// <summary>
		/// Converts a metric to another.
		/// </summary>
		/// <param name="input">The input.</param>
		/// <param name="inputMode">The current mode of the metric.</param>
		/// <param name="outputMode">The new mode of the metric.</param>
		/// <returns>The modified metric.</returns>
		/// <exception cref="NotImplementedException">Following enum values are unimplementable.</exception>
		public static double ConvertToMetricMode(double input, OrbitalTrajectoryMetricMode inputMode, OrbitalTrajectoryMetricMode outputMode)
		{
			// A same-mode request returns the input unchanged, so callers need not check the modes
			// before converting.
			if (inputMode == outputMode)
			{
				return input;
			}

			switch (inputMode)
			{
				case OrbitalTrajectoryMetricMode.SemiMajorAxis:
					if (outputMode == OrbitalTrajectoryMetricMode.RevolutionsPerDay)
					{
						// The library's mean motion is scaled by the 86400 seconds in a day to
						// give a per-day figure.
						return OrbitalMechanics.SemiMajorAxisToMeanMotion(input) * 86400;
					}
					break;
				case OrbitalTrajectoryMetricMode.RevolutionsPerDay:
					if (outputMode == OrbitalTrajectoryMetricMode.SemiMajorAxis)
					{
						// Revolutions per day is divided by 86400 to give a per-second rate before
						// conversion, the inverse of the branch above.
						return OrbitalMechanics.MeanMotionToSemiMajorAxis(input / 86400);
					}
					break;
			}

			// Reached only for mode values other than SemiMajorAxis and RevolutionsPerDay, since
			// every differing pair of those two returns above.
			throw new NotImplementedException();
		}

		/// <summary>
		/// Converts a longitude of ascending node from one mode to another.
		/// </summary>
		/// <param name="input">The input.</param>
		/// <param name="inputMode">The current mode of the input value.</param>
		/// <param name="outputMode">The new mode of the input value.</param>
		/// <param name="epoch">The epoch.</param>
		/// <returns>The modified metric.</returns>
		/// <exception cref="NotImplementedException">Following enum values are unimplementable.</exception>
		public static double ConvertToLongitudeOfAscendingNodeMode(double input, OrbitalTrajectoryLongitudeOfAscendingNodeMode inputMode, OrbitalTrajectoryLongitudeOfAscendingNodeMode outputMode, GnssTime epoch)
		{
			// Same-mode requests skip the origin lookup entirely and return the angle as given.
			if (inputMode == outputMode)
			{
				return input;
			}

			// The J2000 origin longitude at this epoch is the offset between the two references;
			// it is computed once for both directions. Input and result are in radians.
			var j2000OriginLongitude = OrbitalMechanics.GetJ2000OriginLongitude(epoch);
			switch (inputMode)
			{
				case OrbitalTrajectoryLongitudeOfAscendingNodeMode.Epoch:
					if (outputMode == OrbitalTrajectoryLongitudeOfAscendingNodeMode.J2000)
					{
						// Adding 2π before the remainder keeps the result in [0, 2π) for
						// differences down to −2π, since C#'s % keeps the dividend's sign. For
						// example, input 0.1 and origin 0.3 give (−0.2 + 2π) % 2π ≈ 6.083.
						return ((input - j2000OriginLongitude) + (2 * Math.PI)) % (2 * Math.PI);
					}
					break;
				case OrbitalTrajectoryLongitudeOfAscendingNodeMode.J2000:
					if (outputMode == OrbitalTrajectoryLongitudeOfAscendingNodeMode.Epoch)
					{
						// This reverse shift adds the origin, so converting Epoch to J2000 and
						// back returns the original angle modulo 2π.
						return ((input + j2000OriginLongitude) + (2 * Math.PI)) % (2 * Math.PI);
					}
					break;
			}

			// Reached only for mode values other than Epoch and J2000, since every differing pair
			// of those two returns above.
			throw new NotImplementedException();
		}
	}
}
