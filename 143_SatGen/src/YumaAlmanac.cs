/*
 * Reads and writes Yuma-format GPS almanac text, loads broadcast ephemerides into satellite
 * records, and moves Keplerian elements to new reference times. ReadFromStream parses
 * blank-line-separated "key: value" blocks into a per-slot array, resolves each almanac week
 * against a reference time and keeps the raw text, while WriteToStream emits the same key layout.
 * Propagation measures elapsed time from an element's own week and time of ephemeris. It advances
 * the mean anomaly by the corrected mean motion and the right ascension by its rate, minus a
 * week-count term times the datum's angular velocity, then normalizes both angles. Reference times
 * come from QuantizeTime and from FindReferenceTime, which searches a fixed table of
 * seconds-of-week.
 */
using Melmevo.DataTypes;
using Melmevo.Ephemeris;
using Melmevo.Geodetics;
using Melmevo.Gnss;
using Melmevo.Gnss.Receiver.Common.Data;
using Melmevo.Gnss.SatGen;
using Melmevo.Maths;
using Melmevo.Utilities;

using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using Almanac = Melmevo.Gnss.SatGen.Almanac;

/// <summary>
/// Describes a GPS almanac.
/// </summary>
internal sealed class YumaAlmanac : Almanac {
	/// <summary>
	/// Length of the validity range attached to each propagated satellite; the range always starts
	/// at the quantized datum.
	/// </summary>
	private static readonly GnssTimeSpan ValidityWindowSpan;
	/// <summary>
	/// Step used by QuantizeTime to floor the second of week.
	/// </summary>
	private static readonly int QuantizationSeconds;
	/// <summary>
	/// Candidate seconds-of-week that FindReferenceTime tries in array order within each week; the
	/// first that passes wins, so the order matters.
	/// </summary>
	private static readonly int[] ReferenceSecondsOfWeek;
	/// <summary>
	/// Added to the target to get the latest acceptable reference, and subtracted from a candidate
	/// before its restart time is worked out.
	/// </summary>
	private static readonly GnssTimeSpan ReferenceOffset;

	public static GnssTimeSpan ValidityWindow {
		[DebuggerStepThrough]
		get => ValidityWindowSpan;
	}

	/// <summary>
	/// Integer division floors the second of week to a multiple of the step within the same week;
	/// with a step of 3600, second 5000 becomes 3600.
	/// </summary>
	private protected override GnssTime QuantizeTime(in GnssTime datum, LeapSeconds leapSeconds) {
		int secondOfWeek = datum.GpsSecondOfWeek / QuantizationSeconds * QuantizationSeconds;
		return GnssTime.FromGps(datum.GpsWeek, secondOfWeek);
	}

	/// <summary>
	/// Starts from the quantized datum and adds an hour offset: three signal values share one
	/// offset and every other signal gets two hours.
	/// </summary>
	private protected override GnssTime AdjustTimeForSignal(
		in GnssTime datum,
		SignalType signal,
		LeapSeconds leapSeconds
	) {
		GnssTime refTime = QuantizeTime(datum, leapSeconds);

		long signalValue = (long)signal;
		if (signalValue == 2 || signalValue == IntConstants.ewj(44) || signalValue == IntConstants.ewj(23)) {
			return refTime + GnssTimeSpan.FromHours(IntConstants.ewm(0));
		}

		return refTime + GnssTimeSpan.FromHours(2);
	}

	/// <summary>
	/// Satellites already in Ephemeris state only get a fresh validity range; all others are
	/// advanced to time and marked Ephemeris. The cast throws InvalidCastException for any other
	/// satellite type.
	/// </summary>
	private protected override KeplerSatellite2 PropagateSatellite(
		in GnssTime datum,
		in GnssTime time,
		Satellite satellite,
		LeapSeconds leapSeconds
	) {
		KeplerSatellite2 alm = (KeplerSatellite2)satellite;

		GnssTime refTime = QuantizeTime(datum, leapSeconds);

		Range<GnssTime, GnssTimeSpan> range = new(refTime, ValidityWindowSpan);

		if (alm.Signal == SatelliteStatus.Ephemeris) {
			KeplerSatellite2 a = alm.CloneSatellite();
			((Satellite)a).ValidityRange = range;
			// Set explicitly from the source so the result carries the source's values whatever
			// CloneSatellite copies.
			a.IssueOfData = alm.IssueOfData;
			a.IssueOfClock = alm.IssueOfClock;
			return a;
		}

		int TimeWeek = time.GpsWeek;
		int TimeSecond = time.GpsSecondOfWeek;
		// IssueOfData becomes the second of week divided by a constant, and IssueOfClock keeps the
		// bits of that quotient selected by a mask.
		int wn = TimeSecond / IntConstants.ewj(165);
		int x = wn & IntConstants.ewj(82);

		int refT = alm.TimeOfEphemeris;
		int refTW = alm.EphemerisWeek;
		GnssTime toaRef = GnssTime.FromGps(refTW, refT);
		// Elapsed seconds from the element's own reference to the target; negative when the target
		// is earlier.
		double tk = (time - toaRef).Seconds;
		// Zero when both times fall in the same week, so only the rate term then moves the right
		// ascension.
		int w = (TimeWeek - refTW) * IntConstants.ewj(249);

		double n = alm.MeanMotion + alm.MeanMotionDelta;
		double m = alm.MeanAnomalyAtEpoch + n * tk;
		double MAAdj = FastMath.NormalizeRadiansPi(m);
		double raan =
			alm.RightAscensionAtWeek +
			tk * alm.RightAscensionRate -
			w * alm.GeodeticDatum.AngularVelocity;
		raan = FastMath.NormalizeRadiansPi(raan);

		// The reference fields are moved to the target time so that the new angles are relative to
		// it; leaving the old ones would make a later propagation apply tk twice.
		KeplerSatellite2 gpsAlm = alm.WithSignal(SatelliteStatus.Ephemeris);
		gpsAlm.RightAscensionAtWeek = raan;
		gpsAlm.MeanAnomalyAtEpoch = MAAdj;

		gpsAlm.IssueOfData = wn;
		gpsAlm.IssueOfClock = x;
		gpsAlm.TimeOfEphemeris = TimeSecond;
		gpsAlm.EphemerisWeek = TimeWeek;

		((Satellite)gpsAlm).ValidityRange = range;

		return gpsAlm;
	}

	/// <summary>
	/// Tries the week after the target's week first, then the target's week, each with the table in
	/// order. It skips candidates later than target plus offset and returns the first whose restart
	/// time is at or before the target.
	/// </summary>
	internal override GnssTime FindReferenceTime(in GnssTime target, in int index = 0) {
		// Initialising:
		int targetWeek = target.GpsWeek;
		GnssTime adjustedTarget = target + ReferenceOffset;

		// Generate list of possible reference times
		GnssTime reference;
		for (int week = targetWeek + 1; week >= targetWeek; --week) {
			foreach (int secondOfWeek in ReferenceSecondsOfWeek) {
				reference = GnssTime.FromGps(week, secondOfWeek);

				if (reference > adjustedTarget) {
					continue; // Can't use this
				}

				GnssTime refPlus53 = reference - ReferenceOffset + GnssTimeSpan.OneDay;
				// Restart second: the day of week of candidate minus offset plus one day is
				// scaled, floored by integer division, increased by two and multiplied back.
				int restartTime = (refPlus53.GpsDayOfWeek * IntConstants.ewj(164) / IntConstants.ewj(261) + 2) * IntConstants.ewj(261);
				GnssTime restart = GnssTime.FromGps(refPlus53.GpsWeek, restartTime);

				if (target >= restart) {
					// Theoretically valid time
					return reference;
				}
			}
		}

		// When no candidate qualifies, the failure is logged and target plus offset is returned,
		// which is not a table value.
		Melmevo.Utilities.IRLLogger logger = Melmevo.Utilities.RLLogger.GetLogger();   
		logger.LogMessage($"Fail 801, {target}");

		// No valid reference time
		return adjustedTarget;
	}

	/// <summary>
	/// Same advance as PropagateSatellite without the Ephemeris shortcut, marking the result
	/// Predicted; a change to the propagation formula has to be made in both.
	/// </summary>
	private protected override KeplerSatellite2 CreatePropagatedSatellite(
		in GnssTime datum,
		in GnssTime time,
		Satellite satellite,
		LeapSeconds leapSeconds
	) {
		KeplerSatellite2 alm = (KeplerSatellite2)satellite;

		int TimeWeek = time.GpsWeek;
		int TimeSecond = time.GpsSecondOfWeek;
		int wn = TimeSecond / IntConstants.ewj(165);
		int x = wn & IntConstants.ewj(82);

		int refT = alm.TimeOfEphemeris;
		int refTW = alm.EphemerisWeek;
		GnssTime toaRef = GnssTime.FromGps(refTW, refT);
		double tk = (time - toaRef).Seconds;
		int w = (TimeWeek - refTW) * IntConstants.ewj(249);

		double n = alm.MeanMotion + alm.MeanMotionDelta;
		double m = alm.MeanAnomalyAtEpoch + n * tk;
		double MAAdj = FastMath.NormalizeRadiansPi(m);
		double raan =
			alm.RightAscensionAtWeek +
			tk * alm.RightAscensionRate -
			w * alm.GeodeticDatum.AngularVelocity;
		raan = FastMath.NormalizeRadiansPi(raan);

		GnssTime refTime = QuantizeTime(datum, leapSeconds);
		Range<GnssTime, GnssTimeSpan> range = new(refTime, ValidityWindowSpan);

		KeplerSatellite2 gpsAlm = alm.WithSignal(SatelliteStatus.Predicted);
		gpsAlm.RightAscensionAtWeek = raan;
		gpsAlm.MeanAnomalyAtEpoch = MAAdj;

		gpsAlm.IssueOfData = wn;
		gpsAlm.IssueOfClock = x;
		gpsAlm.TimeOfEphemeris = TimeSecond;
		gpsAlm.EphemerisWeek = TimeWeek;

		((Satellite)gpsAlm).ValidityRange = range;

		return gpsAlm;
	}

	/// <summary>
	/// Re-references a Kepler satellite in place to the time from FindReferenceTime, using decimal
	/// arithmetic; other satellite types are ignored.
	/// </summary>
	internal override void __ndcab052dced2781673d086a8(in GnssTime target, Satellite satellite) {
		if (satellite is not KeplerSatellite2 gpsAlm) {
			return;
		}

		GnssTime reference = FindReferenceTime(target, 0);

		int targetWeek = reference.GpsWeek;
		int targetSecond = reference.GpsSecondOfWeek;

		int refWeek = gpsAlm.EphemerisWeek;
		int refSecond = gpsAlm.TimeOfEphemeris;

		// Already at that reference, so Signal and the elements stay untouched.
		if (targetSecond == refSecond && targetWeek == refWeek) {
			return;
		}

		gpsAlm.Signal = SatelliteStatus.Almanac;
		GnssTime toaRef = GnssTime.FromGps(refWeek, refSecond);

		// Casting a NaN or infinite double to decimal throws OverflowException.
		decimal tk = (reference - toaRef).SecondsDecimal;
		int w = (targetWeek - refWeek) * IntConstants.ewj(249);

		// tk and w have already been taken from the old week and time; overwriting these first
		// would make both zero.
		gpsAlm.EphemerisWeek = targetWeek;
		gpsAlm.TimeOfEphemeris = targetSecond;

		decimal n = (decimal)gpsAlm.MeanMotion + (decimal)gpsAlm.MeanMotionDelta;
		gpsAlm.MeanAnomalyAtEpoch = (double)FastMath.NormalizeRadiansPi((decimal)gpsAlm.MeanAnomalyAtEpoch + n * tk);

		decimal raan = (decimal)gpsAlm.RightAscensionAtWeek + tk * (decimal)gpsAlm.RightAscensionRate - w * (decimal)gpsAlm.GeodeticDatum.AngularVelocity;
		gpsAlm.RightAscensionAtWeek = (double)FastMath.NormalizeRadiansPi(raan);
	}

	/// <summary>
	/// Each non-blank line with exactly one colon becomes a lowercase key and its value; header
	/// lines without a colon are ignored. A blank line or the end of the stream closes a block, and
	/// a repeated key within one block throws ArgumentException from Dictionary.Add.
	/// </summary>
	internal static YumaAlmanac ReadFromStream(System.IO.Stream source, in GnssTime refTime) {
		using TextReader reader = new StreamReader(source, Encoding.UTF8, true, 1024, true);
		string line;
		Dictionary<string, string> items = new();
		KeplerSatellite2[] list = new KeplerSatellite2[GpsConstellation.SatelliteSlots];
		// After the end of the stream line is null, but the loop runs once more while items remain
		// so that the last block is flushed.
		while ((line = reader.ReadLine()) is { } || items.Count > 0) {
			if (!string.IsNullOrWhiteSpace(line?.Trim())) {
				string[] split = line.Split(':');
				if (split.Length == 2) {
					items.Add(split[0].Trim().ToLowerInvariant(), split[1].Trim());
				}
				continue;
			}
			if (items.Count <= 0) { continue; }
			KeplerSatellite2 current = new() { Signal = SatelliteStatus.Raw };

			// Keys match by prefix, so "SQRT(A)" also matches the "sqrt(a)  (m 1/2)" key that
			// WriteToStream produces.
			if (TryGetAlmanacItem("ID", items, out double id)) {
				current.Id = (int)id;
				// An Id above the slot count becomes -1, while an Id equal to it is kept.
				if (current.Id > GpsConstellation.SatelliteSlots) { current.Id = -1; }
			}

			if (TryGetAlmanacItem("Health", items, out double health)) { current.StatusWord = (int)health; }
			if (TryGetAlmanacItem("Eccentricity", items, out double eccentricity)) { current.Eccentricity = eccentricity; }
			if (TryGetAlmanacItem("Time of Applicability(s)", items, out double toa)) { current.TimeOfEphemeris = (int)toa; }
			if (TryGetAlmanacItem("Orbital Inclination(rad)", items, out double orbitalInclination)) { current.Inclination = orbitalInclination; }
			if (TryGetAlmanacItem("Rate of Right Ascen(r/s)", items, out double rateOfLongitude)) { current.RightAscensionRate = rateOfLongitude; }
			if (TryGetAlmanacItem("SQRT(A)", items, out double sqrtA)) { current.SqrtSemiMajorAxis = sqrtA; }
			if (TryGetAlmanacItem("Right Ascen at Week(rad)", items, out double raan)) { current.RightAscensionAtWeek = raan; }
			if (TryGetAlmanacItem("Argument of Perigee(rad)", items, out double argumentOfPerigee)) { current.ArgumentOfPerigee = argumentOfPerigee; }
			if (TryGetAlmanacItem("Mean Anom(rad)", items, out double ma)) { current.MeanAnomalyAtEpoch = ma; }
			if (TryGetAlmanacItem("Af0(s)", items, out double af0)) { current.ClockBias = af0; }
			if (TryGetAlmanacItem("Af1(s/s)", items, out double af1)) { current.ClockDrift = af1; }

			if (TryGetAlmanacItem("week", items, out double week)) {
				int aweek = (int)week;
				int rWS = refTime.GpsWeek;
				// Rollover the almanac week
				while (aweek < rWS - IntConstants.ewj(151)) {
					aweek += 1024;
				}
				current.EphemerisWeek = aweek;
			}

			// A block with a negative Index is dropped, and a later block with the same Index
			// replaces an earlier one.
			if (current.Index >= 0) {
				list[current.Index] = current;
			}

			items.Clear();
		}

		// Rewinds to store the whole text as RawAlmanac, so the stream must be seekable; both
		// readers leave it open.
		source.Seek(0, System.IO.SeekOrigin.Begin);
		using TextReader sr = new StreamReader(source, Encoding.UTF8, true, 1024, true);
		string rawAlmanac = sr.ReadToEnd();
		// With no slot filled, an empty YumaAlmanac without raw text is returned.
		if (list.Any(a => a != null)) {
			// Keeps the slot layout, nulls included, with each entry copied into Almanac status.
			KeplerSatellite2[] almanacArray = list.Select(a => a?.WithSignal(SatelliteStatus.Almanac)).ToArray(list.Length);

			return new() {
				fbf = list,
				fbg = almanacArray,
				RawAlmanac = rawAlmanac
			};
		}

		return new YumaAlmanac();
	}

	/// <summary>
	/// Any stops at the first key that starts with the prefix and whose value parses; with no such
	/// key the value is 0 and false is returned.
	/// </summary>
	private static bool TryGetAlmanacItem(string prefix, Dictionary<string, string> items, out double value) {
		double parsed = 0;
		bool found = items.Any(p => p.Key.StartsWith(prefix, StringComparison.OrdinalIgnoreCase) && double.TryParse(p.Value, (NumberStyles)IntConstants.ewj(173), CultureInfo.InvariantCulture, out parsed));
		value = parsed;
		return found;
	}

	/// <summary>
	/// Copies the ephemeris found under each slot number, from 0 to the slot count minus 1; fbe is
	/// replaced only when at least one slot was filled.
	/// </summary>
	internal void LoadFromEphemeris(EphemerisLibrary library) {
		if (!library.IsInitialised || library.GpsEphemerides.Count == 0) {
			return;
		}

		bool flag = false;
		KeplerSatellite2[] list = new KeplerSatellite2[GpsConstellation.SatelliteSlots];
		for (int i = 0; i < GpsConstellation.SatelliteSlots; i++) {
			if (library.GpsEphemerides.TryGetValue(i, out GpsEphemeris? value)) {
				flag = true;
				list[i] = new KeplerSatellite2 {
					Signal = SatelliteStatus.Ephemeris,
					OrbitalData = default,
					Id = ((GnssEphemeris)value).Id,
					ArgumentOfPerigee = value.ArgumentOfPerigee,
					Eccentricity = value.Eccentricity,
					StatusWord = value.Health,
					Inclination = value.Inclination,
					IssueOfData = value.IssueOfDataClock,
					IssueOfClock = value.IssueOfDataEphemeris,
					RightAscensionAtWeek = value.LongitudeOfAscendingNode,
					MeanAnomalyAtEpoch = value.MeanAnomaly,
					MeanMotionDelta = value.MeanMotionCorrection,
					InclinationRate = value.RateOfInclination,
					RightAscensionRate = value.RateOfLongitudeOfAscendingNode,
					SemiMajorAxis = value.SemiMajorAxis,
					TimeOfEphemeris = value.TimeOfApplicability,
					EphemerisWeek = value.WeekOfApplicability,
					GroupDelay = value.TGD,
					ClockBias = value.Af0,
					ClockDrift = value.Af1,
					ClockDriftRate = value.Af2,
					PolynomialCoefficients = value.Alpha,
					PeriodicCoefficients = value.Beta,
					CosInclinationCorrection = value.Cic,
					SinInclinationCorrection = value.Cis,
					CosRadiusCorrection = value.Crc,
					SinRadiusCorrection = value.Crs,
					CosLatitudeCorrection = value.Cuc,
					SinLatitudeCorrection = value.Cus
				};
			}
		}

		if (flag) {
			fbe = list;
		}
	}

	/// <summary>
	/// Returns false for a null almanac or one with no entries. Each remaining entry is written as
	/// a block using keys that ReadFromStream parses, and disposing the writer also closes the
	/// caller's stream.
	/// </summary>
	internal static bool WriteToStream(System.IO.Stream stream, YumaAlmanac almanac) {
		if (almanac == null || !almanac.fbf.Any(a => a is not null)) {
			return false;
		}

		using StreamWriter streamWriter = new(stream);
		KeplerSatellite2[] array = [.. almanac.fbf
			.Select(ElsetForSat => ElsetForSat as KeplerSatellite2)
			.Where(ElsetForSat => ElsetForSat is not null)
			.Select(ElsetForSat => ElsetForSat!)];
		for (int i = 0; i < array.Length; i++) {
			KeplerSatellite2 gpsAlmanac = array[i];
			// Written modulo 1024, for example 2300 becomes 252; ReadFromStream restores the full
			// week through rollover.
			int num = gpsAlmanac.EphemerisWeek % 1024;
			streamWriter.WriteLine($"****** Week {num} almanac for PRN-{gpsAlmanac.Id:D2} ******");
			streamWriter.WriteLine($"ID:                         {gpsAlmanac.Id}");
			streamWriter.WriteLine($"Health:                     {gpsAlmanac.StatusWord}");
			streamWriter.WriteLine($"Eccentricity:               {gpsAlmanac.Eccentricity}");
			streamWriter.WriteLine($"Time of Applicability(s):   {gpsAlmanac.TimeOfEphemeris}");
			streamWriter.WriteLine($"Orbital Inclination(rad):   {gpsAlmanac.Inclination}");
			streamWriter.WriteLine($"Rate of Right Ascen(r/s):   {gpsAlmanac.RightAscensionRate}");
			streamWriter.WriteLine($"SQRT(A)  (m 1/2):           {gpsAlmanac.SqrtSemiMajorAxis}");
			streamWriter.WriteLine($"Right Ascen at Week(rad):   {gpsAlmanac.RightAscensionAtWeek}");
			streamWriter.WriteLine($"Argument of Perigee(rad):   {gpsAlmanac.ArgumentOfPerigee}");
			streamWriter.WriteLine($"Mean Anom(rad):             {gpsAlmanac.MeanAnomalyAtEpoch}");
			streamWriter.WriteLine($"Af0(s):                     {gpsAlmanac.ClockBias}");
			streamWriter.WriteLine($"Af1(s/s):                   {gpsAlmanac.ClockDrift}");
			streamWriter.WriteLine($"week:                       {num}");
			// A blank line separates blocks, with none after the last one.
			if (i < array.Length - 1) {
				streamWriter.WriteLine();
			}
		}

		return true;
	}
}
