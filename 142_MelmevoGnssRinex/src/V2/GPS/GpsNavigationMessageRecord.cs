/*
 * Describes one broadcast ephemeris entry for a single GPS satellite. It holds the epoch, the
 * clock bias, drift and drift-rate terms, and the Keplerian orbit elements with their harmonic
 * correction terms. It also holds status values such as health, accuracy, issue-of-data codes and
 * fit interval. The class is plain storage with no constructor, no validation and no unit
 * conversion. Each value carries whatever units and scaling the filling code used, so a consumer
 * computing a position or clock correction must apply the unit labels in the property comments
 * itself.
 */
namespace Melmevo.Gnss.Rinex.V2.GPS
{
    using System;

    /// <summary>
    /// Most fields are double, including values that are codes or flags (CodesOnL2, L2PDataFlag,
    /// FitInterval, Iodc, Iode, the spares), so comparing them with integer codes needs an explicit
    /// conversion or a tolerance. Only Prn, GpsWeek and SvHealth are int. Epoch is a DateTime,
    /// while Toe and TransmissionTime hold plain second counts in a double rather than a date.
    /// Every property is zero, or DateTime.MinValue for Epoch, until assigned, so an unfilled
    /// record looks the same as one holding real zeros.
    /// </summary>
    public class GpsNavigationMessageRecord
    {
        /// <summary>
        /// Gets or sets Radians Semi circles - the longitude of the ascending node of orbit plane at the weekly epoch.
        /// </summary>
        /// <value>
        /// The big omega.
        /// </value>
        public double BigOmega { get; set; }

        /// <summary>
        /// Gets or sets the Radians per second.
        /// </summary>
        /// <value>
        /// The big omega dot.
        /// </value>
        public double BigOmegaDot { get; set; }

        /// <summary>
        /// Gets or sets the Radians - second harmonic perturbation cosine.
        /// </summary>
        /// <value>
        /// The cic.
        /// </value>
        public double Cic { get; set; }

        /// <summary>
        /// Gets or sets the Radians - second harmonic perturbation sine.
        /// </summary>
        /// <value>
        /// The cis.
        /// </value>
        public double Cis { get; set; }

        /// <summary>
        /// Gets or sets the Codes on L2 channel.
        /// </summary>
        /// <value>
        /// The codes on l2.
        /// </value>
        public double CodesOnL2 { get; set; }

        /// <summary>
        /// Gets or sets the Meters - cosine harmonic correction term to orbit radius.
        /// </summary>
        /// <value>
        /// The CRC.
        /// </value>
        public double Crc { get; set; }

        /// <summary>
        /// Gets or sets the Meters - sine harmonic correction to orbit radius.
        /// </summary>
        /// <value>
        /// The CRS.
        /// </value>
        public double Crs { get; set; }

        /// <summary>
        /// Gets or sets the Radians - amplitude of the second order harmonic perturbations of the argument of latitude (cosine).
        /// </summary>
        /// <value>
        /// The cuc.
        /// </value>
        public double Cuc { get; set; }

        /// <summary>
        /// Gets or sets the Radians - amplitude of the second order harmonic perturbations of the argument of latitude (sine).
        /// </summary>
        /// <value>
        /// The cus.
        /// </value>
        public double Cus { get; set; }

        /// <summary>
        /// Gets or sets the Semi circles/sec - Mean motion difference from subcomputed value.
        /// </summary>
        /// <value>
        /// The delta n.
        /// </value>
        public double DeltaN { get; set; }

        /// <summary>
        /// Gets or sets the Unitless - orbital eccentricity.
        /// </summary>
        /// <value>
        /// The eccentricity.
        /// </value>
        public double Eccentricity { get; set; }

        /// <summary>
        /// Gets or sets the Epoch (YR/MONTH/DAY/HR/MIN/SEC).
        /// </summary>
        /// <value>
        /// The epoch.
        /// </value>
        public DateTime Epoch { get; set; }

        /// <summary>
        /// Gets or sets the Fit Interval. Fit interval used for calculation - 0: 4 hours. 1: greater than 4 hours.
        /// </summary>
        /// <value>
        /// The fit interval.
        /// </value>
        public double FitInterval { get; set; }

        /// <summary>
        /// Gets or sets the GPS week.
        /// </summary>
        /// <value>
        /// The GPS week.
        /// </value>
        public int GpsWeek { get; set; }

        /// <summary>
        /// Gets or sets the Semi circles - inclination angle at reference time.
        /// </summary>
        /// <value>
        /// The i0.
        /// </value>
        public double I0 { get; set; }

        /// <summary>
        /// Gets or sets the Semi circles/sec - time rate of change of inclination angle.
        /// </summary>
        /// <value>
        /// The i dot.
        /// </value>
        public double IDot { get; set; }

        /// <summary>
        /// Gets or sets the Units - Issue of Data Clock - code that enables a user to check for a new batch of data.
        /// </summary>
        /// <value>
        /// The iodc.
        /// </value>
        public double Iodc { get; set; }

        /// <summary>
        /// Gets or sets the Units -issue of Data Ephemeris (matches 8 LSBs of IODC for proper data set).
        /// </summary>
        /// <value>
        /// The iode.
        /// </value>
        public double Iode { get; set; }

        /// <summary>
        /// Gets or sets the L2 P data flag.
        /// </summary>
        /// <value>
        /// The L2 p data flag.
        /// </value>
        public double L2PDataFlag { get; set; }

        /// <summary>
        /// Gets or sets the Semi circles - mean anomaly at reference time.
        /// </summary>
        /// <value>
        /// The m0.
        /// </value>
        public double M0 { get; set; }

        /// <summary>
        /// Gets or sets the Semi circles - argument of perigee.
        /// </summary>
        /// <value>
        /// The omega.
        /// </value>
        public double Omega { get; set; }

        /// <summary>
        /// Gets or sets the PRN.
        /// </summary>
        /// <value>
        /// The prn in a decimal format.
        /// </value>
        public int Prn { get; set; }

        /// <summary>
        /// Gets or sets the Spare.
        /// </summary>
        /// <value>
        /// The spare1.
        /// </value>
        public double Spare1 { get; set; }

        /// <summary>
        /// Gets or sets the Spare.
        /// </summary>
        /// <value>
        /// The spare2.
        /// </value>
        public double Spare2 { get; set; }

        /// <summary>
        /// Gets or sets the Meters^1/2 - square root of the semi-major axis.
        /// </summary>
        /// <value>
        /// The sqrt a.
        /// </value>
        public double SqrtA { get; set; }

        /// <summary>
        /// Gets or sets the Meters - SV accuracy.
        /// </summary>
        /// <value>
        /// The sv accuracy.
        /// </value>
        public double SvAccuracy { get; set; }

        /// <summary>
        /// Gets or sets the Seconds - SV clock bias.
        /// </summary>
        /// <value>
        /// The sv clock bias.
        /// </value>
        public double SvClockBias { get; set; }

        /// <summary>
        /// Gets or sets the seconds/seconds - SV clock drift.
        /// </summary>
        /// <value>
        /// The sv clock drift.
        /// </value>
        public double SvClockDrift { get; set; }

        /// <summary>
        /// Gets or sets the seconds/seconds per second - clock drift rate.
        /// </summary>
        /// <value>
        /// The sv clock drift rate.
        /// </value>
        public double SvClockDriftRate { get; set; }

        /// <summary>
        /// Gets or sets the Unitless - SV health (6 bit health code).
        /// </summary>
        /// <value>
        /// The sv health.
        /// </value>
        public int SvHealth { get; set; }

        /// <summary>
        /// Gets or sets the Seconds - estimated group delay differential - L1-L2 correction term.
        /// </summary>
        /// <value>
        /// The TGD.
        /// </value>
        public double Tgd { get; set; }

        /// <summary>
        /// Gets or sets the seconds - reference time ephemeris.
        /// </summary>
        /// <value>
        /// The toe.
        /// </value>
        public double Toe { get; set; }

        /// <summary>
        /// Gets or sets the transmission time.
        /// </summary>
        /// <value>
        /// The transmission time.
        /// </value>
        public double TransmissionTime { get; set; }
    }
}
