using System.Runtime.CompilerServices;

/// <summary>
/// The second-order periodic corrections of the GLONASS almanac orbit (GLONASS ICD, the algorithm for a
/// satellite's position from the almanac) for the oblateness of the Earth. B is the scale 3/2 J2 (ae/a)^2,
/// l = e cos(omega) and h = e sin(omega); each correction is its value at the mean longitude of the time
/// asked for (harmonics[1]) less its value at the mean argument of the almanac time (harmonics[2]).
/// </summary>
internal sealed partial class KeplerSatellite3
{
    private static double Difference(HarmonicTerms[] harmonics, System.Func<HarmonicTerms, double> term)
        => term(harmonics[1]) - term(harmonics[2]);

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    private static double ComputeSemiMajorAxisCorrection(in double scale, in double semiMajorAxis, in double sinInclinationSquared, in double inclinationTerm, in double l, in double h, HarmonicTerms[] harmonics)
    {
        double b = scale, s2 = sinInclinationSquared, t = inclinationTerm, ll = l, hh = h;
        return semiMajorAxis * Difference(harmonics, x =>
            2 * b * t * (ll * x.CosFirst + hh * x.SinFirst)
            + b * s2 * (0.5 * hh * x.SinFirst - 0.5 * ll * x.CosFirst + x.CosSecond + 3.5 * ll * x.CosThird + 3.5 * hh * x.SinThird));
    }

    private static double ComputeEccentricitySinCorrection(in double scale, in double sinInclinationSquared, in double cosInclinationSquared, in double inclinationTerm, in double l, in double h, HarmonicTerms[] harmonics)
    {
        double b = scale, s2 = sinInclinationSquared, c2 = cosInclinationSquared, t = inclinationTerm, ll = l, hh = h;
        return Difference(harmonics, x =>
            b * t * (x.SinFirst + 1.5 * ll * x.SinSecond - 1.5 * hh * x.CosSecond)
            - 0.25 * b * s2 * (x.SinFirst - 7.0 / 3.0 * x.SinThird + 5 * ll * x.SinSecond - 8.5 * ll * x.SinFourth + 8.5 * hh * x.CosFourth + hh * x.CosSecond)
            - 0.5 * b * c2 * ll * x.SinSecond);
    }

    private static double ComputeEccentricityCosCorrection(in double scale, in double sinInclinationSquared, in double cosInclinationSquared, in double inclinationTerm, in double l, in double h, HarmonicTerms[] harmonics)
    {
        double b = scale, s2 = sinInclinationSquared, c2 = cosInclinationSquared, t = inclinationTerm, ll = l, hh = h;
        return Difference(harmonics, x =>
            b * t * (x.CosFirst + 1.5 * ll * x.CosSecond + 1.5 * hh * x.SinSecond)
            - 0.25 * b * s2 * (-x.CosFirst - 7.0 / 3.0 * x.CosThird - 5 * hh * x.SinSecond - 8.5 * ll * x.CosFourth - 8.5 * hh * x.SinFourth + ll * x.CosSecond)
            + 0.5 * b * c2 * hh * x.SinSecond);
    }

    private static double ComputeNodeLongitudeCorrection(in double scale, in double cosInclination, in double l, in double h, HarmonicTerms[] harmonics)
    {
        double b = scale, ci = cosInclination, ll = l, hh = h;
        return Difference(harmonics, x =>
            -b * ci * (3.5 * ll * x.SinFirst - 2.5 * hh * x.CosFirst - 0.5 * x.SinSecond - 7.0 / 6.0 * ll * x.SinThird + 7.0 / 6.0 * hh * x.CosThird));
    }

    private static double ComputeMeanLongitudeCorrection(in double scale, in double sinInclinationSquared, in double cosInclinationSquared, in double inclinationTerm, in double l, in double h, HarmonicTerms[] harmonics)
    {
        double b = scale, s2 = sinInclinationSquared, c2 = cosInclinationSquared, t = inclinationTerm, ll = l, hh = h;
        return Difference(harmonics, x =>
            2 * b * t * (1.75 * ll * x.SinFirst - 1.75 * hh * x.CosFirst)
            + 3 * b * s2 * (-7.0 / 24.0 * hh * x.CosFirst - 7.0 / 24.0 * ll * x.SinFirst - 49.0 / 72.0 * hh * x.CosThird + 49.0 / 72.0 * ll * x.SinThird + 0.25 * x.SinSecond)
            + b * c2 * (3.5 * ll * x.SinFirst - 2.5 * hh * x.CosFirst - 0.5 * x.SinSecond - 7.0 / 6.0 * ll * x.SinThird + 7.0 / 6.0 * hh * x.CosThird));
    }

    private static double ComputeInclinationCorrection(in double scale, in double sinInclination, in double cosInclination, in double l, in double h, HarmonicTerms[] harmonics)
    {
        double b = scale, si = sinInclination, ci = cosInclination, ll = l, hh = h;
        return Difference(harmonics, x =>
            0.5 * b * si * ci * (-ll * x.CosFirst + hh * x.SinFirst + x.CosSecond + 7.0 / 3.0 * ll * x.CosThird + 7.0 / 3.0 * hh * x.SinThird));
    }
}
