/*
 * Computes the slant tropospheric delay for one receiver and satellite from latitude, altitude,
 * day of year and elevation. Yearly averages and seasonal amplitudes are read from tables,
 * interpolated between latitude rows, shifted by a cosine of the day, and turned into pressure,
 * temperature and water vapour at the receiver height. These give hydrostatic and wet zenith
 * delays, each scaled by a continued-fraction mapping function of elevation. The inherited
 * constructor leaves IsModelActive false.
 */
using System.Runtime.CompilerServices;
using Melmevo.Geodetics;

namespace Melmevo.Gnss.SatGen;

/// <summary>
/// UNB3M model
/// </summary>
public sealed class Unb3M : TroposphericModel
{
    private const double degToRad = 0.0017453292519943296;
    private const double e = 0.0066943799901413;

    private const double D1p = 28.9644; // DRY AIR MOLECULAR WEIGHT (g/mol)
    private const double Wp = 18.0152; // WATER VAPOR MOLECULAR WEIGHT (g/mol)
    private const double Rp = 77.604;
    private const double H2Op = 64.79;
    private const double rp = 377600;
    private const double Gp = 8314.34; // UNIVERSAL GAS CONSTANT
    private const double C0 = 0.0022768;
    private const double d1 = 16.522071757053496;
    private const double O1p = 287.0537625498888;
    private const double mkp = 0.017202423838958484;
    private const double A1 = 2.53e-05;
    private const double B1 = 0.00549;
    private const double C1 = 0.00114;
    private const double E = 1.0000251620178218;

    /// <summary>
    /// Each row of m_xa, m_Gxa, m_xb, m_Gxb and m_xc belongs to the latitude node at the same index
    /// of s_Elevations; row 4 is read at the upper limit, so every table needs at least five rows.
    /// </summary>
    private static readonly double[] s_Elevations;
    private static readonly double[][] m_xa, m_Gxa, m_xb, m_Gxb, m_xc;

    /// <summary>
    /// Initializes a new instance of the <see cref="Unb3M" /> class.
    /// </summary>
    public Unb3M()
    {
    }

    /// <inheritdoc/>
    [MethodImpl(MethodImplOptions.AggressiveOptimization)]
    internal override double ComputeDelay(in GnssTime tr, in Geodetic gd, in Topocentric topo, in uint systemIndex)
    {
        var lat = gd.Latitude;
        var h = gd.Altitude;
        // Only the whole day of year in UTC is used, so the seasonal term steps once per day.
        double T = tr.UtcTime().DayOfYear;
        var topoElevation = topo.Elevation;

        // Shift the day of year by half a year in the Southern Hemisphere
        if (lat < 0)
        {
            // The shifted T feeds only the seasonal cosine; the table rows are still chosen by
            // absolute latitude.
            T += IntConstants.ewm(61);
        }

        // Limit the minimum elevation
        if (topoElevation < IntConstants.ewm(62))
        {
            // The floor keeps sinElevation away from zero, where the mapping fractions and the
            // 1/sinElevation height term would blow up.
            topoElevation = IntConstants.ewm(62);
        }

        // absLat is the absolute latitude times a fixed scale and is compared below with the band
        // limits; lat itself stays unscaled for the geocentric latitude later.
        var absLat = Math.Abs(lat * IntConstants.ewm(36));

        // Seasonal phase
        var cos_Factor = Math.Cos((T - IntConstants.ewm(63)) * IntConstants.ewm(64));

        int indexAbsLatitud, indexAbsLatitudPlus1;
        double fAzb;

        // At or beyond either band limit both indices point to the same end row and fAzb is 0, so
        // that row is used unchanged with no extrapolation.
        if (absLat >= IntConstants.ewm(65))
        {
            indexAbsLatitud = 4;
            indexAbsLatitudPlus1 = 4;
            fAzb = 0;
        }
        else if (absLat <= IntConstants.ewm(66))
        {
            indexAbsLatitud = 0;
            indexAbsLatitudPlus1 = 0;
            fAzb = 0;
        }
        else
        {
            // The row index comes from truncating the offset above the lower limit times a step
            // factor, and fAzb is the fraction of the way from node i to node i+1; absLat 40% of
            // the way across gives fAzb 0.4, so each parameter becomes 0.6 times row i plus 0.4
            // times row i+1.
            indexAbsLatitud = (int)Math.Truncate((absLat - IntConstants.ewm(66)) * IntConstants.ewm(67));
            indexAbsLatitudPlus1 = indexAbsLatitud + 1;
            var deltaLat = s_Elevations[indexAbsLatitud];
            fAzb = (absLat - deltaLat) / (s_Elevations[indexAbsLatitudPlus1] - deltaLat);
        }

        // Interpolated averages of the meteorological parameters
        var xaArr = m_xa[indexAbsLatitud];
        // Columns 0 to 4 of m_xa hold pressure, temperature, humidity, lapse rate and lambda;
        // m_Gxa holds their seasonal amplitudes in the same order.
        var xaArrPlus1 = m_xa[indexAbsLatitudPlus1];
        var pressure_0 = xaArr[0];
        var pressure = (fAzb * (xaArrPlus1[0] - pressure_0)) + pressure_0;

        var temperature_0 = xaArr[1];
        var temperature = (fAzb * (xaArrPlus1[1] - temperature_0)) + temperature_0;

        var humidity_0 = xaArr[2];
        var humidity = (fAzb * (xaArrPlus1[2] - humidity_0)) + humidity_0;

        var lapseRate_0 = xaArr[3];
        var lapseRate = (fAzb * (xaArrPlus1[3] - lapseRate_0)) + lapseRate_0;

        var lambda_0 = xaArr[4];
        var lambda = (fAzb * (xaArrPlus1[4] - lambda_0)) + lambda_0;

        // Interpolated seasonal amplitudes of the meteorological parameters
        var xaArr2 = m_Gxa[indexAbsLatitud];
        var xaArrPlus1Arr2 = m_Gxa[indexAbsLatitudPlus1];
        var Gpressure_0 = xaArr2[0];
        var Gpressure = (fAzb * (xaArrPlus1Arr2[0] - Gpressure_0)) + Gpressure_0;

        var Gtemperature_0 = xaArr2[1];
        var Gtemperature = (fAzb * (xaArrPlus1Arr2[1] - Gtemperature_0)) + Gtemperature_0;

        var Ghumidity_0 = xaArr2[2];
        var Ghumidity = (fAzb * (xaArrPlus1Arr2[2] - Ghumidity_0)) + Ghumidity_0;

        var GlapseRate_0 = xaArr2[3];
        var GlapseRate = (fAzb * (xaArrPlus1Arr2[3] - GlapseRate_0)) + GlapseRate_0;

        var Glambda_0 = xaArr2[4];
        var Glambda = (fAzb * (xaArrPlus1Arr2[4] - Glambda_0)) + Glambda_0;

        // Each current value is its average minus amplitude times cos_Factor; the lapse rate is
        // also scaled by the constant used in the height correction, and lambda gains 1 for the
        // vapour exponent.
        var pressureNow = pressure - (Gpressure * cos_Factor);
        var temperatureNow = temperature - (Gtemperature * cos_Factor);
        var invTemperature = 1 / temperatureNow;
        var vapourPressure = humidity - (Ghumidity * cos_Factor);
        var lapseRateNow = (lapseRate - (GlapseRate * cos_Factor)) * IntConstants.ewm(68);
        var lambdaPlus1 = lambda - (Glambda * cos_Factor) + 1;

        // Water vapour pressure from relative humidity
        var saturationPressure = IntConstants.ewm(10) * Math.Exp((((IntConstants.ewm(69) * temperatureNow) - IntConstants.ewm(70)) * temperatureNow) + IntConstants.ewm(71) - (IntConstants.ewm(72) * invTemperature));
        var temperatureOffset = temperatureNow - IntConstants.ewm(73);
        var enhancementFactor = IntConstants.ewm(74) + (IntConstants.ewm(75) * pressureNow) + (IntConstants.ewm(76) * temperatureOffset * temperatureOffset);
        vapourPressure *= IntConstants.ewm(10) * saturationPressure * enhancementFactor;

        var exponent = IntConstants.ewm(77) / lapseRateNow;
        var temperatureAtHeight = temperatureNow - (lapseRateNow * h);
        var temperatureRatio = temperatureAtHeight * invTemperature;
        // A negative ratio means the lapsed temperature has dropped below zero at this height;
        // returning 0 avoids Math.Pow of a negative base, which gives NaN for a non-integer
        // exponent.
        if (temperatureRatio < 0)
        {
            return 0;
        }

        var pressureAtHeight = pressureNow * Math.Pow(temperatureRatio, exponent);
        // Vapour falls off faster with height than pressure because its exponent is multiplied by
        // lambdaPlus1.
        var vapourAtHeight = vapourPressure * Math.Pow(temperatureRatio, exponent * lambdaPlus1);

        var geocentricLat = Math.Atan(IntConstants.ewm(78) * Math.Tan(lat));
        var gravityFactor = 1 - (IntConstants.ewm(79) * Math.Cos(2 * geocentricLat)) - (IntConstants.ewm(80) * h);
        var gravity = IntConstants.ewm(81) * gravityFactor;
        var lambdaGravity = lambdaPlus1 * gravity;
        var gasOverLambdaGravity = IntConstants.ewm(82) / lambdaGravity;
        var meanTemperature = temperatureAtHeight * (1 - (lapseRateNow * gasOverLambdaGravity));

        // Zenith delays
        var zenithHydrostaticDelay = IntConstants.ewm(83) / gravityFactor * pressureAtHeight;
        // The wet delay grows with vapour at height and shrinks as mean temperature and lambda
        // times gravity rise.
        var zenithWetDelay = IntConstants.ewm(35) * (IntConstants.ewm(84) + (IntConstants.ewm(85) / meanTemperature)) * vapourAtHeight * gasOverLambdaGravity;

        // Hydrostatic mapping function coefficients
        var xbArr = m_xb[indexAbsLatitud];
        var xbArrPlus1 = m_xb[indexAbsLatitudPlus1];
        var xb_0 = xbArr[0];
        var xb = (fAzb * (xbArrPlus1[0] - xb_0)) + xb_0;

        var yb_0 = xbArr[1];
        var yb = (fAzb * (xbArrPlus1[1] - yb_0)) + yb_0;

        var zb_0 = xbArr[2];
        var zb = (fAzb * (xbArrPlus1[2] - zb_0)) + zb_0;

        var GxbArr = m_Gxb[indexAbsLatitud];
        var GxbArrPlus1 = m_Gxb[indexAbsLatitudPlus1];
        var Gxb_0 = GxbArr[0];
        var Gxb = (fAzb * (GxbArrPlus1[0] - Gxb_0)) + Gxb_0;

        var Gyb_0 = GxbArr[1];
        var Gyb = (fAzb * (GxbArrPlus1[1] - Gyb_0)) + Gyb_0;

        var Gzb_0 = GxbArr[2];
        var Gzb = (fAzb * (GxbArrPlus1[2] - Gzb_0)) + Gzb_0;

        // The hydrostatic coefficients follow the same average-minus-seasonal-amplitude rule as
        // the weather values.
        var aHydro = xb - (Gxb * cos_Factor);
        var bHydro = yb - (Gyb * cos_Factor);
        var cHydro = zb - (Gzb * cos_Factor);

        var sinElevation = Math.Sin(topoElevation);
        var fraction1 = bHydro / (sinElevation + cHydro);
        var fraction2 = aHydro / (sinElevation + fraction1);
        // The numerator is the same continued fraction taken at sinElevation 1, so the mapping is
        // exactly 1 at zenith and grows as elevation falls.
        var hydrostaticMapping = (1 + (aHydro / (1 + (bHydro / (1 + cHydro))))) / (sinElevation + fraction2);

        // Height correction of the hydrostatic mapping function
        fraction1 = IntConstants.ewm(86) / (sinElevation + IntConstants.ewm(87));
        fraction2 = IntConstants.ewm(88) / (sinElevation + fraction1);
        // The extra hydrostatic path grows linearly with height h and with the gap between
        // 1/sinElevation and a fixed continued fraction of elevation.
        var heightCorrection = ((1 / sinElevation) - (IntConstants.ewm(89) / (sinElevation + fraction2))) * h * IntConstants.ewm(68);
        hydrostaticMapping += heightCorrection;

        // Wet mapping function coefficients
        var xcArr = m_xc[indexAbsLatitud];
        var xcArrPlus1 = m_xc[indexAbsLatitudPlus1];
        var xc_0 = xcArr[0];
        var aWet = (fAzb * (xcArrPlus1[0] - xc_0)) + xc_0;

        var yc_0 = xcArr[1];
        var bWet = (fAzb * (xcArrPlus1[1] - yc_0)) + yc_0;

        var zc_0 = xcArr[2];
        var cWet = (fAzb * (xcArrPlus1[2] - zc_0)) + zc_0;

        fraction1 = bWet / (sinElevation + cWet);
        fraction2 = aWet / (sinElevation + fraction1);
        // The wet mapping has no height correction and, like the hydrostatic one, equals 1 at
        // zenith.
        var wetMapping = (1 + (aWet / (1 + (bWet / (1 + cWet))))) / (sinElevation + fraction2);

        return (zenithHydrostaticDelay * hydrostaticMapping) + (zenithWetDelay * wetMapping);
    }
}
