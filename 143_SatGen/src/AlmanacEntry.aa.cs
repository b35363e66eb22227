/*
 * Holds the BeiDou orbital and clock parameters of an AlmanacEntry and keeps derived values
 * current as they are set. Setting Eccentricity, Inclination or SemiMajorAxis recomputes private
 * caches that ComputeStateVectors reads directly: eccentricity factors, inclination sine and
 * cosine, the squared axis, axisDelta and mean motion. Each of the six harmonic amplitude setters
 * re-evaluates the hasHarmonics flag from all six, so propagation can skip the correction terms
 * when every amplitude is zero.
 */
using System;
using Melmevo.Geodetics;
using Melmevo.Gnss;

sealed partial class AlmanacEntry
{
    /// <summary>
    /// Fixed to the BeiDou reference datum. The SemiMajorAxis setter reads its SqrtGM, and state
    /// propagation reads its rotation rate, GM and equatorial radius.
    /// </summary>
    internal override Datum GeodeticDatum => BeiDouConstellation.ReferenceDatum;

    public override ConstellationType ConstellationType => ConstellationType.BeiDou;

    /// <summary>
    /// Constant term of the clock polynomial that ComputeClockBias evaluates, where ClockDrift
    /// multiplies elapsed seconds and ClockDriftRate multiplies their square. WithSignal zeroes all
    /// three on the copy it returns.
    /// </summary>
    public double ClockBias
    {
        get;

        set;
    }

    public double ClockDrift
    {
        get;

        set;
    }

    public double ClockDriftRate
    {
        get;

        set;
    }

    public double SupplementalTerm1
    {
        get;

        set;
    }

    public double SupplementalTerm2
    {
        get;

        set;
    }

    public double SupplementalTerm3
    {
        get;

        set;
    }

    public double SupplementalTerm4
    {
        get;

        set;
    }

    public double SupplementalTerm5
    {
        get;

        set;
    }

    public double SupplementalTerm6
    {
        get;

        set;
    }

    public double SupplementalTerm7
    {
        get;

        set;
    }

    public double SupplementalTerm8
    {
        get;

        set;
    }

    public double SupplementalTerm9
    {
        get;

        set;
    }

    public double PerigeeArgument
    {
        get => perigeeArgument;

        set => perigeeArgument = value;
    }

    public double LatitudeCosineAmplitude
    {
        get => latitudeCosine;

        set
        {
            latitudeCosine = value;
            // The flag is true when any of the six harmonic amplitudes is nonzero. Each setter
            // re-checks the other five, so clearing the last nonzero amplitude turns the harmonic
            // corrections off again.
            hasHarmonics = value != 0 || LatitudeSineAmplitude != 0 || RadiusSineAmplitude != 0 || RadiusCosineAmplitude != 0 || InclinationSineAmplitude != 0 || InclinationCosineAmplitude != 0;
        }
    }

    public double LatitudeSineAmplitude
    {
        get => latitudeSine;

        set
        {
            latitudeSine = value;
            hasHarmonics = value != 0 || LatitudeCosineAmplitude != 0 || RadiusSineAmplitude != 0 || RadiusCosineAmplitude != 0 || InclinationSineAmplitude != 0 || InclinationCosineAmplitude != 0;
        }
    }

    public double RadiusCosineAmplitude
    {
        get => radiusCosine;

        set
        {
            radiusCosine = value;
            hasHarmonics = value != 0 || LatitudeSineAmplitude != 0 || LatitudeCosineAmplitude != 0 || RadiusSineAmplitude != 0 || InclinationSineAmplitude != 0 || InclinationCosineAmplitude != 0;
        }
    }

    public double RadiusSineAmplitude
    {
        get => radiusSine;

        set
        {
            radiusSine = value;
            hasHarmonics = value != 0 || LatitudeSineAmplitude != 0 || LatitudeCosineAmplitude != 0 || RadiusCosineAmplitude != 0 || InclinationSineAmplitude != 0 || InclinationCosineAmplitude != 0;
        }
    }

    public double InclinationCosineAmplitude
    {
        get => inclinationCosineTerm;

        set
        {
            inclinationCosineTerm = value;
            hasHarmonics = value != 0 || LatitudeSineAmplitude != 0 || LatitudeCosineAmplitude != 0 || RadiusSineAmplitude != 0 || RadiusCosineAmplitude != 0 || InclinationSineAmplitude != 0;
        }
    }

    public double InclinationSineAmplitude
    {
        get => inclinationSineTerm;

        set
        {
            inclinationSineTerm = value;
            hasHarmonics = value != 0 || LatitudeSineAmplitude != 0 || LatitudeCosineAmplitude != 0 || RadiusSineAmplitude != 0 || RadiusCosineAmplitude != 0 || InclinationCosineAmplitude != 0;
        }
    }

    /// <summary>
    /// The arrays are stored by reference, not copied, and the memberwise copy made by
    /// CloneSatellite shares them with the clone.
    /// </summary>
    public double[] Coefficients
    {
        get => coefficients;

        set => coefficients = value;
    }

    public double[] SecondaryCoefficients
    {
        get => secondaryCoefficients;

        set => secondaryCoefficients = value;
    }

    public double Eccentricity
    {
        get => eccentricity;

        set
        {
            eccentricity = value;
            // Example: e = 0.6 gives eccentricityFactor sqrt(1.6 / 0.4) = 2 and eccentricityRoot
            // sqrt(1 - 0.36) = 0.8. At e = 1 the factor becomes infinite, and above 1 both values
            // become NaN.
            eccentricityFactor = Math.Sqrt((1 + eccentricity) / (1 - eccentricity));
            eccentricityRoot = Math.Sqrt(1 - (eccentricity * eccentricity));
        }
    }

    public double RightAscensionAtEpoch
    {
        get => rightAscensionAtEpoch;

        set => rightAscensionAtEpoch = value;
    }

    public double MeanAnomalyAtEpoch
    {
        get => meanAnomalyAtEpoch;

        set => meanAnomalyAtEpoch = value;
    }

    public double MeanMotionDelta
    {
        get => meanMotionDelta;

        set => meanMotionDelta = value;
    }

    internal double AuxiliaryValue
    {
        get => auxiliaryValue;

        set => auxiliaryValue = value;
    }

    public double Inclination
    {
        get => inclination;

        set
        {
            // The sine and cosine are cached because propagation uses them unchanged whenever
            // InclinationRate is zero and no harmonics are set.
            inclination = value;
            (inclinationSine, inclinationCosine) = SinCos(inclination);
        }
    }

    public double InclinationRate
    {
        get => inclinationRate;

        set => inclinationRate = value;
    }

    public double RightAscensionRate
    {
        get => rightAscensionRate;

        set => rightAscensionRate = value;
    }

    public double SemiMajorAxis
    {
        get => semiMajorAxisRoot;

        // The value stored and returned is the square root of the semi-major axis. The setter
        // squares it and chooses axisDelta against one of two reference constants depending on a
        // threshold. It then caches mean motion sqrt(GM / a^3) as SqrtGM / (a * root). Example: a
        // root of 5000 gives a = 25,000,000.
        set
        {
            semiMajorAxisRoot = value;
            semiMajorAxis = semiMajorAxisRoot * semiMajorAxisRoot;
            axisDelta = semiMajorAxis < IntConstants.GetDouble(448) ? semiMajorAxis - IntConstants.GetDouble(450) : semiMajorAxis - IntConstants.GetDouble(449);
            meanMotion = GeodeticDatum.SqrtGM / (semiMajorAxis * semiMajorAxisRoot);
        }
    }

    public double AxisSquaredDelta => axisDelta;

    public double MeanMotion => meanMotion;

    public int DataIssue
    {
        get => dataIssue;

        set => dataIssue = value;
    }

    public int HealthCode
    {
        get => healthCode;

        set => healthCode = value;
    }

    /// <summary>
    /// Together with WeekNumber this forms the epoch from which propagation and clock times are
    /// measured. It also enters the Earth-rotation term of the node angle.
    /// </summary>
    public int TimeOfEphemeris
    {
        get => timeOfEphemeris;

        set => timeOfEphemeris = value;
    }

    public int WeekNumber
    {
        get => weekNumber;

        set => weekNumber = value;
    }

    public int AccuracyIndex
    {
        get => accuracyIndex;

        set => accuracyIndex = value;
    }
}
