/*
 * Predicts a satellite's Earth-fixed position, and on request its velocity, acceleration and
 * relativistic clock term, from Keplerian orbit elements. It also evaluates the satellite's clock
 * offset as a polynomial in time since the ephemeris epoch. Property setters keep derived values
 * in step: the semi-major axis and its square root refresh each other and the mean motion,
 * inclination and eccentricity refresh cached trigonometric and square-root factors, and each of
 * the six harmonic corrections refreshes a flag that lets propagation skip them.
 * ComputeStateVectors reads these cached fields directly, so elements must be assigned through the
 * properties before propagating.
 */
using System;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using Melmevo.Geodetics;
using Melmevo.Gnss;
using Melmevo.Maths;

namespace Melmevo.Gnss.SatGen;

/// <summary>
/// The debugger label appends Disabled only when IsEnabled is false, and the nq specifier drops the
/// quotes around that text.
/// </summary>
[DebuggerDisplay("ID={Id} {ConstellationType} {OrbitType} {IsEnabled ? string.Empty : \"Disabled\", nq}")]
internal sealed class KeplerSatellite2 : Satellite
{
	/// <summary>
	/// Kept in step with semiMajorAxis and meanMotion; the three are written together only by the
	/// SemiMajorAxis and SqrtSemiMajorAxis setters, so none should be assigned alone.
	/// </summary>
	private double sqrtSemiMajorAxis;

	private double semiMajorAxis;

	/// <summary>
	/// Unperturbed mean motion from the datum's SqrtGM and the semi-major axis; ComputeStateVectors
	/// adds MeanMotionDelta to it on each call.
	/// </summary>
	private double meanMotion;

	private double inclination;

	/// <summary>
	/// Sine and cosine of the base inclination, used unchanged by ComputeStateVectors when neither
	/// an inclination rate nor a harmonic correction applies.
	/// </summary>
	private double sinInclination;

	private double cosInclination;

	private double argumentOfPerigee;

	private double eccentricity;

	/// <summary>
	/// Both are derived from eccentricity by its setter: the first scales the tangent term when
	/// turning eccentric anomaly into argument of latitude, the second scales the
	/// argument-of-latitude rate.
	/// </summary>
	private double anomalyFactor;

	private double sqrtOneMinusEccentricitySquared;

	private double cosLatitudeCorrection;

	private double sinLatitudeCorrection;

	private double cosRadiusCorrection;

	private double sinRadiusCorrection;

	private double cosInclinationCorrection;

	private double sinInclinationCorrection;

	/// <summary>
	/// Set by every harmonic correction setter from all six current corrections; it gates the
	/// correction blocks in both the position and the velocity steps.
	/// </summary>
	private bool hasHarmonicCorrections;

	private double[] polynomialCoefficients;

	private double[] periodicCoefficients;

	private int statusWord;

	private EphemerisFlag orbitType;

	private ClockCode healthFlags;

	private EphemerisHealth orbitalData;

	private double rightAscensionAtWeek;

	private double rightAscensionRate;

	private double meanAnomalyAtEpoch;

	private double meanMotionDelta;

	private double inclinationRate;

	private double clockBias;

	private double clockDrift;

	private double clockDriftRate;

	private double groupDelay;

	private int issueOfData;

	private int issueOfClock;

	private int timeOfEphemeris;

	private int ephemerisWeek;

	/// <summary>
	/// GM, Earth rotation rate and equatorial radius used throughout the orbit computation all come
	/// from the GPS constellation's datum.
	/// </summary>
	internal override Datum GeodeticDatum
	{
		[DebuggerStepThrough]
		get
		{
			return GpsConstellation.GeodeticDatum;
		}
	}

	public override ConstellationType ConstellationType
	{
		[DebuggerStepThrough]
		get
		{
			return (ConstellationType)IntConstants.ewj(2);
		}
	}

	public EphemerisHealth OrbitalData
	{
		[DebuggerStepThrough]
		get
		{
			return orbitalData;
		}
		[DebuggerStepThrough]
		set
		{
			orbitalData = value;
		}
	}

	public double SemiMajorAxis
	{
		[DebuggerStepThrough]
		get
		{
			return semiMajorAxis;
		}
		[DebuggerStepThrough]
		set
		{
			// Example: assigning 4 stores a square root of 2 and a mean motion of SqrtGM / 8,
			// since the axis times its square root is 8.
			semiMajorAxis = value;
			sqrtSemiMajorAxis = Math.Sqrt(value);
			meanMotion = GeodeticDatum.SqrtGM / (semiMajorAxis * sqrtSemiMajorAxis);
		}
	}

	public double SqrtSemiMajorAxis
	{
		[DebuggerStepThrough]
		get
		{
			return sqrtSemiMajorAxis;
		}
		[DebuggerStepThrough]
		set
		{
			sqrtSemiMajorAxis = value;
			// Squaring here keeps semiMajorAxis consistent without taking a square root.
			semiMajorAxis = sqrtSemiMajorAxis * sqrtSemiMajorAxis;
			meanMotion = GeodeticDatum.SqrtGM / (semiMajorAxis * sqrtSemiMajorAxis);
		}
	}

	public double RightAscensionAtWeek
	{
		[DebuggerStepThrough]
		get
		{
			return rightAscensionAtWeek;
		}
		[DebuggerStepThrough]
		set
		{
			rightAscensionAtWeek = value;
		}
	}

	public double RightAscensionRate
	{
		[DebuggerStepThrough]
		get
		{
			return rightAscensionRate;
		}
		[DebuggerStepThrough]
		set
		{
			rightAscensionRate = value;
		}
	}

	public double MeanAnomalyAtEpoch
	{
		[DebuggerStepThrough]
		get
		{
			return meanAnomalyAtEpoch;
		}
		[DebuggerStepThrough]
		set
		{
			meanAnomalyAtEpoch = value;
		}
	}

	internal double MeanMotion
	{
		[DebuggerStepThrough]
		get
		{
			return meanMotion;
		}
	}

	public double MeanMotionDelta
	{
		[DebuggerStepThrough]
		get
		{
			return meanMotionDelta;
		}
		[DebuggerStepThrough]
		set
		{
			meanMotionDelta = value;
		}
	}

	public double Inclination
	{
		[DebuggerStepThrough]
		get
		{
			return inclination;
		}
		[DebuggerStepThrough]
		set
		{
			inclination = value;
			// Caching the sine and cosine spares propagation any trigonometry on inclination when
			// no rate or harmonic terms apply.
			var (sinValue, cosValue) = SinCos(inclination);
			sinInclination = sinValue;
			cosInclination = cosValue;
		}
	}

	public double InclinationRate
	{
		[DebuggerStepThrough]
		get
		{
			return inclinationRate;
		}
		[DebuggerStepThrough]
		set
		{
			inclinationRate = value;
		}
	}

	public double ArgumentOfPerigee
	{
		[DebuggerStepThrough]
		get
		{
			return argumentOfPerigee;
		}
		[DebuggerStepThrough]
		set
		{
			argumentOfPerigee = value;
		}
	}

	public double Eccentricity
	{
		[DebuggerStepThrough]
		get
		{
			return eccentricity;
		}
		set
		{
			eccentricity = value;
			// Both factors are recomputed on every assignment so ComputeStateVectors never takes
			// these square roots per call.
			anomalyFactor = Math.Sqrt((IntConstants.ewm(9) + eccentricity) / (IntConstants.ewm(9) - eccentricity));
			sqrtOneMinusEccentricitySquared = Math.Sqrt(IntConstants.ewm(9) - eccentricity * eccentricity);
		}
	}

	public double CosLatitudeCorrection
	{
		[DebuggerStepThrough]
		get
		{
			return cosLatitudeCorrection;
		}
		[DebuggerStepThrough]
		set
		{
			cosLatitudeCorrection = value;
			// Each correction setter recomputes the flag from its new value and the other five
			// current values, so the flag reflects the latest state whatever order the six are
			// assigned in.
			hasHarmonicCorrections = ((value != IntConstants.ewm(3) || SinLatitudeCorrection != IntConstants.ewm(3) || SinRadiusCorrection != IntConstants.ewm(3) || CosRadiusCorrection != IntConstants.ewm(3) || SinInclinationCorrection != IntConstants.ewm(3)) ? IntConstants.ewj(1) : (((CosInclinationCorrection == IntConstants.ewm(3) ? 1 : 0) == IntConstants.ewj(2)) ? 1 : 0)) != 0;
		}
	}

	public double SinLatitudeCorrection
	{
		[DebuggerStepThrough]
		get
		{
			return sinLatitudeCorrection;
		}
		[DebuggerStepThrough]
		set
		{
			sinLatitudeCorrection = value;
			hasHarmonicCorrections = ((value != IntConstants.ewm(3) || CosLatitudeCorrection != IntConstants.ewm(3) || SinRadiusCorrection != IntConstants.ewm(3) || CosRadiusCorrection != IntConstants.ewm(3) || SinInclinationCorrection != IntConstants.ewm(3)) ? IntConstants.ewj(1) : (((CosInclinationCorrection == IntConstants.ewm(3) ? 1 : 0) == IntConstants.ewj(2)) ? 1 : 0)) != 0;
		}
	}

	public double CosRadiusCorrection
	{
		[DebuggerStepThrough]
		get
		{
			return cosRadiusCorrection;
		}
		[DebuggerStepThrough]
		set
		{
			cosRadiusCorrection = value;
			hasHarmonicCorrections = ((value != IntConstants.ewm(3) || SinLatitudeCorrection != IntConstants.ewm(3) || CosLatitudeCorrection != IntConstants.ewm(3) || SinRadiusCorrection != IntConstants.ewm(3) || SinInclinationCorrection != IntConstants.ewm(3)) ? IntConstants.ewj(1) : (((CosInclinationCorrection == IntConstants.ewm(3) ? 1 : 0) == IntConstants.ewj(2)) ? 1 : 0)) != 0;
		}
	}

	public double SinRadiusCorrection
	{
		[DebuggerStepThrough]
		get
		{
			return sinRadiusCorrection;
		}
		[DebuggerStepThrough]
		set
		{
			sinRadiusCorrection = value;
			hasHarmonicCorrections = ((value != IntConstants.ewm(3) || SinLatitudeCorrection != IntConstants.ewm(3) || CosLatitudeCorrection != IntConstants.ewm(3) || CosRadiusCorrection != IntConstants.ewm(3) || SinInclinationCorrection != IntConstants.ewm(3)) ? IntConstants.ewj(1) : (((CosInclinationCorrection == IntConstants.ewm(3) ? 1 : 0) == IntConstants.ewj(2)) ? 1 : 0)) != 0;
		}
	}

	public double CosInclinationCorrection
	{
		[DebuggerStepThrough]
		get
		{
			return cosInclinationCorrection;
		}
		[DebuggerStepThrough]
		set
		{
			cosInclinationCorrection = value;
			hasHarmonicCorrections = ((value != IntConstants.ewm(3) || SinLatitudeCorrection != IntConstants.ewm(3) || CosLatitudeCorrection != IntConstants.ewm(3) || SinRadiusCorrection != IntConstants.ewm(3) || CosRadiusCorrection != IntConstants.ewm(3)) ? IntConstants.ewj(1) : (((SinInclinationCorrection == IntConstants.ewm(3) ? 1 : 0) == IntConstants.ewj(2)) ? 1 : 0)) != 0;
		}
	}

	public double SinInclinationCorrection
	{
		[DebuggerStepThrough]
		get
		{
			return sinInclinationCorrection;
		}
		[DebuggerStepThrough]
		set
		{
			sinInclinationCorrection = value;
			hasHarmonicCorrections = ((value != IntConstants.ewm(3) || SinLatitudeCorrection != IntConstants.ewm(3) || CosLatitudeCorrection != IntConstants.ewm(3) || SinRadiusCorrection != IntConstants.ewm(3) || CosRadiusCorrection != IntConstants.ewm(3)) ? IntConstants.ewj(1) : (((CosInclinationCorrection == IntConstants.ewm(3) ? 1 : 0) == IntConstants.ewj(2)) ? 1 : 0)) != 0;
		}
	}

	public double[] PolynomialCoefficients
	{
		get
		{
			return polynomialCoefficients;
		}
		set
		{
			polynomialCoefficients = value;
		}
	}

	public double[] PeriodicCoefficients
	{
		get
		{
			return periodicCoefficients;
		}
		set
		{
			periodicCoefficients = value;
		}
	}

	public double ClockBias
	{
		[DebuggerStepThrough]
		get
		{
			return clockBias;
		}
		[DebuggerStepThrough]
		set
		{
			clockBias = value;
		}
	}

	public double ClockDrift
	{
		[DebuggerStepThrough]
		get
		{
			return clockDrift;
		}
		[DebuggerStepThrough]
		set
		{
			clockDrift = value;
		}
	}

	public double ClockDriftRate
	{
		[DebuggerStepThrough]
		get
		{
			return clockDriftRate;
		}
		[DebuggerStepThrough]
		set
		{
			clockDriftRate = value;
		}
	}

	public double GroupDelay
	{
		[DebuggerStepThrough]
		get
		{
			return groupDelay;
		}
		[DebuggerStepThrough]
		set
		{
			groupDelay = value;
		}
	}

	public int StatusWord
	{
		[DebuggerStepThrough]
		get
		{
			return statusWord;
		}
		[DebuggerStepThrough]
		set
		{
			// The incoming word is split three ways: a masked copy is stored, the orbit type is
			// the part above the shift, and the health flags are the masked low part; IsTracked is
			// true only when the stored word equals one particular constant.
			statusWord = value & IntConstants.ewj(0);
			orbitType = (EphemerisFlag)(value >> IntConstants.ewj(19));
			healthFlags = (ClockCode)(value & IntConstants.ewj(59));
			IsTracked = (statusWord == IntConstants.ewj(2));
		}
	}

	internal EphemerisFlag OrbitType
	{
		[DebuggerStepThrough]
		get
		{
			return orbitType;
		}
		[DebuggerStepThrough]
		set
		{
			orbitType = value;
			// Rebuilds the word from both parts so StatusWord, OrbitType and HealthFlags stay
			// consistent, and refreshes IsTracked the same way as the StatusWord setter.
			statusWord = (int)((int)orbitType << IntConstants.ewj(19) | (int)healthFlags);
			IsTracked = (statusWord == IntConstants.ewj(2));
		}
	}

	internal ClockCode HealthFlags
	{
		[DebuggerStepThrough]
		get
		{
			return healthFlags;
		}
		[DebuggerStepThrough]
		set
		{
			healthFlags = value;
			statusWord = (int)((int)orbitType << IntConstants.ewj(19) | (int)healthFlags);
			IsTracked = (statusWord == IntConstants.ewj(2));
		}
	}

	public int IssueOfData
	{
		[DebuggerStepThrough]
		get
		{
			return issueOfData;
		}
		[DebuggerStepThrough]
		set
		{
			issueOfData = value;
		}
	}

	public int IssueOfClock
	{
		[DebuggerStepThrough]
		get
		{
			return issueOfClock;
		}
		[DebuggerStepThrough]
		set
		{
			issueOfClock = value;
		}
	}

	public int TimeOfEphemeris
	{
		[DebuggerStepThrough]
		get
		{
			return timeOfEphemeris;
		}
		[DebuggerStepThrough]
		set
		{
			timeOfEphemeris = value;
		}
	}

	public int EphemerisWeek
	{
		[DebuggerStepThrough]
		get
		{
			return ephemerisWeek;
		}
		[DebuggerStepThrough]
		set
		{
			ephemerisWeek = value;
		}
	}

	[MethodImpl(MethodImplOptions.AggressiveOptimization)]
	internal override (Ecef Ecef, Vector3D Velocity) ComputeStateVectors(in GnssTime time, in double timeOffsetSeconds, AccuracyLevel accuracyLevel, out double relativisticCorrection)
	{
		// Elapsed time runs from the epoch rebuilt from EphemerisWeek and TimeOfEphemeris, plus
		// the caller's offset; a negative value propagates backward.
		GnssTime ephemerisEpoch = GnssTime.FromGps(EphemerisWeek, TimeOfEphemeris);
		double elapsed = (time - ephemerisEpoch).Seconds + timeOffsetSeconds;
		double correctedMeanMotion = meanMotion + MeanMotionDelta;
		// The mean anomaly is wrapped by FastMath.NormalizeRadiansPi before Kepler's equation is
		// solved.
		double meanAnomaly = FastMath.NormalizeRadiansPi(MeanAnomalyAtEpoch + correctedMeanMotion * elapsed);
		double eccentricityValue = Eccentricity;
		double eccentricitySinAnomaly = 0.0;
		double radiusFactor = 0.0;
		// InverseKepler returns the eccentric anomaly and, through its ref arguments, fills the
		// eccentricity-times-sine term used later for the radius rate and the ratio of radius to
		// semi-major axis.
		double eccentricAnomaly = OrbitalMechanics.InverseKepler(ref meanAnomaly, ref eccentricityValue, ref eccentricitySinAnomaly, ref radiusFactor);
		// The cached anomalyFactor converts eccentric anomaly to the angle from perigee; adding
		// the argument of perigee gives the argument of latitude.
		double argumentOfLatitude = IntConstants.ewm(26) * Math.Atan(anomalyFactor * Math.Tan(IntConstants.ewm(31) * eccentricAnomaly)) + argumentOfPerigee;
		double radius = semiMajorAxis * radiusFactor;
		double sinI = sinInclination;
		double cosI = cosInclination;
		double sin2U = IntConstants.ewm(3);
		double cos2U = IntConstants.ewm(3);
		// Corrected inclination and fresh trigonometry are needed only when the inclination rate
		// test passes or the harmonic flag is set; otherwise the cached sine and cosine stand.
		if (InclinationRate != IntConstants.ewm(3) || hasHarmonicCorrections)
		{
			double correctedInclination = inclination + InclinationRate * elapsed;
			if (hasHarmonicCorrections)
			{
				// The harmonic terms use the sine and cosine of twice the uncorrected argument of
				// latitude; they are kept in sin2U and cos2U for the velocity step and applied to
				// latitude, radius and inclination.
				var (sinDouble, cosDouble) = SinCos(argumentOfLatitude + argumentOfLatitude);
				sin2U = sinDouble;
				cos2U = cosDouble;
				argumentOfLatitude += SinLatitudeCorrection * sin2U + CosLatitudeCorrection * cos2U;
				radius += SinRadiusCorrection * sin2U + CosRadiusCorrection * cos2U;
				correctedInclination += SinInclinationCorrection * sin2U + CosInclinationCorrection * cos2U;
			}
			var (sinCorrected, cosCorrected) = SinCos(correctedInclination);
			sinI = sinCorrected;
			cosI = cosCorrected;
		}
		var (sinU, cosU) = SinCos(argumentOfLatitude);
		double xOrbital = radius * cosU;
		double yOrbital = radius * sinU;
		// The node longitude subtracts Earth's rotation over elapsed plus TimeOfEphemeris, that is
		// since the start of the ephemeris week, which places the orbit in the Earth-fixed frame.
		var (sinNode, cosNode) = SinCos(FastMath.NormalizeRadiansPi(RightAscensionAtWeek - GeodeticDatum.AngularVelocity * (elapsed + TimeOfEphemeris) + RightAscensionRate * elapsed));
		double yCosI = yOrbital * cosI;
		// Rotates the orbital-plane point by inclination and node longitude into Earth-fixed
		// coordinates.
		double x = xOrbital * cosNode - yCosI * sinNode;
		double y = xOrbital * sinNode + yCosI * cosNode;
		double z = yOrbital * sinI;
		// Higher accuracy levels add work in stages: from one threshold the velocity and
		// relativistic term, and from a higher one the acceleration as well.
		if ((int)accuracyLevel >= IntConstants.ewj(1))
		{
			double anomalyRate = correctedMeanMotion / radiusFactor;
			double latitudeRate = anomalyRate * sqrtOneMinusEccentricitySquared / radiusFactor;
			double argumentOfLatitudeRate = latitudeRate;
			double inclinationDot = InclinationRate;
			// Differentiates the same quantities as the position step: radius rate from the Kepler
			// terms, argument-of-latitude rate scaled by the cached eccentricity root, and, for
			// harmonic terms, twice the latitude rate times the derivative of each sine-cosine
			// pair.
			double radiusDot = semiMajorAxis * anomalyRate * eccentricitySinAnomaly;
			if (hasHarmonicCorrections)
			{
				double twiceLatitudeRate = latitudeRate + latitudeRate;
				inclinationDot += twiceLatitudeRate * (SinInclinationCorrection * cos2U - CosInclinationCorrection * sin2U);
				argumentOfLatitudeRate += twiceLatitudeRate * (SinLatitudeCorrection * cos2U - CosLatitudeCorrection * sin2U);
				radiusDot += twiceLatitudeRate * (SinRadiusCorrection * cos2U - CosRadiusCorrection * sin2U);
			}
			// The node rate includes Earth's rotation so velocity is expressed in the rotating
			// Earth-fixed frame.
			double nodeRate = RightAscensionRate - GeodeticDatum.AngularVelocity;
			double radiusLatitudeRate = radius * argumentOfLatitudeRate;
			double xOrbitalRate = radiusDot * cosU - radiusLatitudeRate * sinU;
			double yOrbitalRate = radiusDot * sinU + radiusLatitudeRate * cosU;
			double sinNodeCosI = sinNode * cosI;
			double cosNodeCosI = cosNode * cosI;
			double xNodeRate = xOrbital * nodeRate;
			double inclinationDotSinI = inclinationDot * sinI;
			// These are the time derivatives of the x, y and z formulas above, taken by the
			// product rule over the orbital-plane terms, node angle and inclination.
			double vx = xOrbitalRate * cosNode - xNodeRate * sinNode - yOrbitalRate * sinNodeCosI - yOrbital * (nodeRate * cosNodeCosI - inclinationDotSinI * sinNode);
			double vy = xOrbitalRate * sinNode + xNodeRate * cosNode + yOrbitalRate * cosNodeCosI - yOrbital * (nodeRate * sinNodeCosI + inclinationDotSinI * cosNode);
			double vz = yOrbitalRate * sinI + yOrbital * inclinationDot * cosI;
			Ecef ecef = new Ecef(x, y, z, vx, vy, vz);
			// The relativistic clock term scales the dot product of position and velocity by a
			// fixed constant.
			relativisticCorrection = IntConstants.ewm(32) * (x * vx + y * vy + z * vz);
			if ((int)accuracyLevel >= IntConstants.ewj(10))
			{
				double radiusSquared = radius * radius;
				double radiusCubed = radius * radiusSquared;
				double equatorialRadiusSquared = GeodeticDatum.SemiMajorAxis * GeodeticDatum.SemiMajorAxis;
				// The acceleration combines central gravity, an oblateness term scaled by GM and
				// the squared equatorial radius over the fifth power of radius, and, for x and y,
				// rotating-frame terms built from twice the velocity and the angular velocity
				// squared times position.
				double oblatenessFactor = IntConstants.ewm(33) * GeodeticDatum.GM * equatorialRadiusSquared / (radiusSquared * radiusCubed);
				double centralTerm = -GeodeticDatum.GM / radiusCubed;
				double zRatio = IntConstants.ewm(29) * z * z / radiusSquared;
				double horizontalTerm = centralTerm + oblatenessFactor * (IntConstants.ewm(9) - zRatio);
				double ax = horizontalTerm * x + GeodeticDatum.AngularVelocity * (vy + vy + x * GeodeticDatum.AngularVelocity);
				double ay = horizontalTerm * y - GeodeticDatum.AngularVelocity * (vx + vx - y * GeodeticDatum.AngularVelocity);
				double az = (centralTerm + oblatenessFactor * (IntConstants.ewm(34) - zRatio)) * z;
				Vector3D acceleration = new Vector3D(ax, ay, az);
				// At this level the second tuple element carries acceleration, not velocity; the
				// velocity is inside the Ecef.
				return (Ecef: ecef, Velocity: acceleration);
			}
			return (Ecef: ecef, Velocity: Vector3D.Empty);
		}
		// Below the velocity threshold the Ecef holds position only and no acceleration is
		// returned.
		relativisticCorrection = IntConstants.ewm(3);
		return (Ecef: new Ecef(x, y, z), Velocity: Vector3D.Empty);
	}

	internal override double ComputeClockBias(GnssTime time)
	{
		GnssTime ephemerisEpoch = GnssTime.FromGps(EphemerisWeek, TimeOfEphemeris);
		// Unlike ComputeStateVectors, no caller offset is added to elapsed here.
		double elapsed = (time - ephemerisEpoch).Seconds;
		// Evaluated in Horner form, then reduced by GroupDelay. Example: a bias of 1e-4 s, a drift
		// of 1e-11, a drift rate of 0 and an elapsed time of 3600 s give 1e-4 + 3.6e-8 seconds
		// minus GroupDelay.
		return ClockBias + elapsed * (ClockDrift + elapsed * ClockDriftRate) - GroupDelay;
	}

	internal override Satellite WithSignal(SatelliteStatus status)
	{
		// The cast requires base.WithSignal to return this type; the four clock terms of the
		// returned satellite are then reset to a fixed constant.
		KeplerSatellite2 satellite = (KeplerSatellite2)base.WithSignal(status);
		satellite.ClockBias = IntConstants.ewm(3);
		satellite.ClockDrift = IntConstants.ewm(3);
		satellite.ClockDriftRate = IntConstants.ewm(3);
		satellite.GroupDelay = IntConstants.ewm(3);
		return satellite;
	}

	internal override Satellite CloneSatellite()
	{
		// MemberwiseClone is shallow: the copy shares the PolynomialCoefficients and
		// PeriodicCoefficients arrays with the original, while numeric fields and cached factors
		// are copied.
		return (KeplerSatellite2)MemberwiseClone();
	}
}
