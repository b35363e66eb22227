using System;
using System.Text.Json.Serialization;
using Melmevo.Geodetics;
using Melmevo.Gnss.Receiver.Common;

namespace Melmevo.Gnss.Receiver.Common.Data
{
    // https://www.gps.gov/technical/icwg/IS-GPS-200K.pdf

    /// <summary>
    /// Class used to store GPS ephemeris data.
    /// </summary>
    [Serializable()]
    public class GpsEphemeris : GnssEphemeris, IEquatable<GpsEphemeris>
    {
        /// <summary>
        /// This is the length of the window IsApplicableTo checks. The window ends at the time of
        /// applicability rather than being centred on it.
        /// </summary>
        private static readonly GnssTimeSpan ephemerisSpan = GnssTimeSpan.FromHours(2);
        private static readonly int ephemerisDuration = (int)ephemerisSpan.Seconds;

        /// <summary>
        /// sqrtA and semiMajorAxis hold one value in two forms. Each setter rewrites the other
        /// field, so whichever was set last is exact and the other is derived from it.
        /// </summary>
        private double sqrtA, semiMajorAxis;
        private Configuration configuration;

        /// <summary>
        /// A record applies only to times strictly inside the two hours that end at its week and
        /// time of applicability. Both ends of that window are excluded.
        /// </summary>
        internal override bool IsApplicableTo(GnssTime gnssTime)
        {
            // TimeOfApplicability is read as seconds into the GPS week given by
            // WeekOfApplicability.
            GnssTime ephemerisTime = GnssTime.FromGps(WeekOfApplicability, TimeOfApplicability);

            // For week 2200 and a time of applicability of 7200 s, times after second 0 and before
            // second 7200 of that week match. Second 7200 itself and anything later do not match.
            return gnssTime < ephemerisTime && ephemerisTime - ephemerisSpan < gnssTime;
        }

        /// <summary>
        /// Gets the constellation.
        /// </summary>
        public override ConstellationType ConstellationType => ConstellationType.Gps;


        /// <summary>
        /// Gets or sets the configuration.
        /// </summary>
        public Configuration Configuration
        {
            get { return this.configuration; }
            set { this.configuration = value; }
        }


        /// <summary>
        /// Gets or sets the semi-major axis of the orbit (in metres).
        /// </summary>
        public double SemiMajorAxis
        {
            get { return this.semiMajorAxis; }
            // Setting 26,559,592.96 m gives a SqrtA of 5153.6. A negative value leaves SqrtA as
            // NaN.
            set { this.semiMajorAxis = value; sqrtA = Math.Sqrt(value); }
        }

        /// <summary>
        /// Gets or sets the square root of the semi major axis.
        /// </summary>
        public double SqrtA
        {
            get { return this.sqrtA; }
            // Setting 5153.6 gives a semi-major axis of 26,559,592.96 m. Equals compares both
            // fields, so the same orbit entered through different setters can differ by rounding
            // in the derived one.
            set { this.sqrtA = value; semiMajorAxis = sqrtA * sqrtA; }
        }
        double longitudeOfAscendingNode;

        /// <summary>
        /// Gets or sets the longitude of the ascending node of the orbit plane (in radians).
        /// </summary>
        public double LongitudeOfAscendingNode
        {
            get { return this.longitudeOfAscendingNode; }
            set { this.longitudeOfAscendingNode = value; }
        }
        double rateOfLongitudeOfAscendingNode;

        /// <summary>
        /// Gets or sets the rate of right ascension (in radians per second).
        /// </summary>
        public double RateOfLongitudeOfAscendingNode
        {
            get { return this.rateOfLongitudeOfAscendingNode; }
            set { this.rateOfLongitudeOfAscendingNode = value; }
        }
        double meanAnomaly;

        /// <summary>
        /// Gets or sets the mean anomaly (in radians).
        /// </summary>
        public double MeanAnomaly
        {
            get { return this.meanAnomaly; }
            set { this.meanAnomaly = value; }
        }
        double meanMotionCorrection;

        /// <summary>
        /// Gets or sets the mean motion difference from the computed value (in radians per second).
        /// </summary>
        public double MeanMotionCorrection
        {
            get { return this.meanMotionCorrection; }
            set { this.meanMotionCorrection = value; }
        }
        double inclination;

        /// <summary>
        /// Gets or sets the inclination (in radians).
        /// </summary>
        public double Inclination
        {
            get { return this.inclination; }
            set { this.inclination = value; }
        }
        double rateOfInclination;

        /// <summary>
        /// Gets or sets the rate of inclination (in radians per second).
        /// </summary>
        public double RateOfInclination
        {
            get { return this.rateOfInclination; }
            set { this.rateOfInclination = value; }
        }
        double argumentOfPerigee;

        /// <summary>
        /// Gets or sets the argument of perigee (in radians).
        /// </summary>
        public double ArgumentOfPerigee
        {
            get { return this.argumentOfPerigee; }
            set { this.argumentOfPerigee = value; }
        }
        double eccentricity;

        /// <summary>
        /// Gets or sets the eccentricity.
        /// </summary>
        public double Eccentricity
        {
            get { return this.eccentricity; }
            set { this.eccentricity = value; }
        }
        double cuc;

        /// <summary>
        /// Gets or sets the cosine amplitude correction to argument of latitude (in metres).
        /// </summary>
        public double Cuc
        {
            get { return this.cuc; }
            set { this.cuc = value; }
        }
        double cus;

        /// <summary>
        /// Gets or sets the sine amplitude correction to the argument of latitude (in metres).
        /// </summary>
        public double Cus
        {
            get { return this.cus; }
            set { this.cus = value; }
        }

        double crc;
        /// <summary>
        /// Gets or sets the cosine amplitude correction to the orbit radius (in metres).
        /// </summary>
        public double Crc
        {
            get { return this.crc; }
            set { this.crc = value; }
        }
        double crs;

        /// <summary>
        /// Gets or sets the sine amplitude correction to orbit radius (in metres).
        /// </summary>
        public double Crs
        {
            get { return this.crs; }
            set { this.crs = value; }
        }
        double cic;

        /// <summary>
        /// Gets or sets the cosine harmonic correction to inclination (in radians).
        /// </summary>
        public double Cic
        {
            get { return this.cic; }
            set { this.cic = value; }
        }
        double cis;

        /// <summary>
        /// Gets or sets the sine harmonic correction to inclination (in radians).
        /// </summary>
        public double Cis
        {
            get { return this.cis; }
            set { this.cis = value; }
        }

        /// <summary>
        /// Gets or sets the Klobuchar alpha parameters.
        /// </summary>
        public Double[] Alpha { get; set; }
        /// <summary>
        /// Gets or sets the Klobuchar beta parameters.
        /// </summary>
        public Double[] Beta { get; set; }

        double af0;

        /// <summary>
        /// Gets or sets the SV clock bias correction coefficient (in seconds).
        /// </summary>
        public double Af0
        {
            get { return this.af0; }
            set { this.af0 = value; }
        }
        double af1;

        /// <summary>
        /// Gets or sets the SV clock drift correction coefficient (in seconds per second).
        /// </summary>
        public double Af1
        {
            get { return this.af1; }
            set { this.af1 = value; }
        }
        double af2;
        /// <summary>
        /// Gets or sets the SV clock drift rate correction coefficient (in seconds per second squared).
        /// </summary>
        public double Af2
        {
            get { return this.af2; }
            set { this.af2 = value; }
        }
        double tgd;

        /// <summary>
        /// Gets or sets the estimated group delay differential (in seconds).
        /// </summary>
        public double TGD
        {
            get { return this.tgd; }
            set { this.tgd = value; }
        }
        int health;

        public int Health
        {
            get => health;
            set => health = value;
        }
        DataHealth dataHealth;

        internal DataHealth DataHealth
        {
            get => dataHealth;
            set => dataHealth = value;
        }
        SignalHealth signalHealth;

        internal SignalHealth SignalHealth
        {
            get => signalHealth;
            set => signalHealth = value;
        }

        /// <summary>
        /// Gets or sets the issue of data (clock) indicator.
        /// </summary>
        public int IssueOfDataClock
        {
            get { return this.issueOfDataClock; }
            set { this.issueOfDataClock = value; }
        }
        int issueOfDataClock;

        /// <summary>
        /// Gets or sets the issue of data (ephemeris) indicator.
        /// </summary>
        public int IssueOfDataEphemeris
        {
            get { return this.issueOfDataEphemeris; }
            set { this.issueOfDataEphemeris = value; }
        }
        int issueOfDataEphemeris;
        int timeOfApplicability;

        /// <summary>
        /// Gets or sets the time of applicability (in seconds).
        /// </summary>
        public int TimeOfApplicability
        {
            get { return this.timeOfApplicability; }
            set { this.timeOfApplicability = value; }
        }

        int weekOfApplicability;
        /// <summary>
        /// Gets or sets the week of applicability (in weeks).
        /// </summary>
        public int WeekOfApplicability
        {
            get { return this.weekOfApplicability; }
            set { this.weekOfApplicability = value; }
        }







        /// <summary>
        /// This adds 4 + 28 × 8 + 3 × 4 + 4 × 4 = 256 bytes to the base size. The amount is fixed
        /// and does not change with the lengths of Alpha or Beta.
        /// </summary>
        public override int Size => base.Size + sizeof(int) + (14 + 14) * sizeof(double) + sizeof(int) + sizeof(int) + sizeof(int) + 4 * sizeof(int);

        /// <summary>
        /// Determines whether the specified object is equal to the current object.
        ///</summary>
        /// <param name="other">The object to compare with the current object.</param>
        ///<returns>
        /// true if the specified object is equal to the current object; otherwise, false.
        ///</returns>
        public bool Equals(GpsEphemeris other)
        {
            // This typed overload accepts derived instances. Only the object overload below
            // requires the exact runtime type.
            if (other == null)
            {
                return false;
            }

            if (ReferenceEquals(this, other))
            {
                return true;
            }

            // This compares only fields declared in this class, not base-class state. Double
            // fields use Equals, under which NaN matches NaN, so a record always equals itself.
            // Alpha and Beta go through object.Equals, so they match only when both records hold
            // the same array instance or both are null.
            return sqrtA.Equals(other.sqrtA)
                && semiMajorAxis.Equals(other.semiMajorAxis)
                && Configuration == other.Configuration
                && LongitudeOfAscendingNode.Equals(other.LongitudeOfAscendingNode)
                && RateOfLongitudeOfAscendingNode.Equals(other.RateOfLongitudeOfAscendingNode)
                && MeanAnomaly.Equals(other.MeanAnomaly)
                && MeanMotionCorrection.Equals(other.MeanMotionCorrection)
                && Inclination.Equals(other.Inclination)
                && RateOfInclination.Equals(other.RateOfInclination)
                && ArgumentOfPerigee.Equals(other.ArgumentOfPerigee)
                && Eccentricity.Equals(other.Eccentricity)
                && Cuc.Equals(other.Cuc)
                && Cus.Equals(other.Cus)
                && Crc.Equals(other.Crc)
                && Crs.Equals(other.Crs)
                && Cic.Equals(other.Cic)
                && Cis.Equals(other.Cis)
                && Equals(Alpha, other.Alpha)
                && Equals(Beta, other.Beta)
                && Af0.Equals(other.Af0)
                && Af1.Equals(other.Af1)
                && Af2.Equals(other.Af2)
                && TGD.Equals(other.TGD)
                && Health == other.Health
                && DataHealth == other.DataHealth
                && SignalHealth == other.SignalHealth
                && IssueOfDataClock == other.IssueOfDataClock
                && IssueOfDataEphemeris == other.IssueOfDataEphemeris
                && TimeOfApplicability == other.TimeOfApplicability
                && WeekOfApplicability == other.WeekOfApplicability;
        }

        ///<summary>Determines whether the specified object is equal to the current object.</summary>
        ///<param name="obj">The object to compare with the current object.</param>
        ///<returns>true if the specified object is equal to the current object; otherwise, false.</returns>
        public override bool Equals(Object obj)
        {
            if (obj == null)
            {
                return false;
            }

            if (ReferenceEquals(this, obj))
            {
                return true;
            }

            // An instance of a derived type is never equal through this overload, even if every
            // field declared here matches.
            if (obj.GetType() != this.GetType())
            {
                return false;
            }

            return Equals((GpsEphemeris)obj);
        }

        ///<summary>Returns a hash code for the current object.</summary>
        ///<returns>A hash code for the current object.</returns>
        public override int GetHashCode()
        {
            // This must hash the same members Equals compares, so equal records give equal codes.
            // A field added to one list must be added to the other. Alpha and Beta are hashed by
            // array reference, which matches how Equals compares them.
            HashCode hashCode = new HashCode();
            hashCode.Add(sqrtA);
            hashCode.Add(semiMajorAxis);
            hashCode.Add(Configuration);
            hashCode.Add(LongitudeOfAscendingNode);
            hashCode.Add(RateOfLongitudeOfAscendingNode);
            hashCode.Add(MeanAnomaly);
            hashCode.Add(MeanMotionCorrection);
            hashCode.Add(Inclination);
            hashCode.Add(RateOfInclination);
            hashCode.Add(ArgumentOfPerigee);
            hashCode.Add(Eccentricity);
            hashCode.Add(Cuc);
            hashCode.Add(Cus);
            hashCode.Add(Crc);
            hashCode.Add(Crs);
            hashCode.Add(Cic);
            hashCode.Add(Cis);
            hashCode.Add(Alpha);
            hashCode.Add(Beta);
            hashCode.Add(Af0);
            hashCode.Add(Af1);
            hashCode.Add(Af2);
            hashCode.Add(TGD);
            hashCode.Add(Health);
            hashCode.Add(DataHealth);
            hashCode.Add(SignalHealth);
            hashCode.Add(IssueOfDataClock);
            hashCode.Add(IssueOfDataEphemeris);
            hashCode.Add(TimeOfApplicability);
            hashCode.Add(WeekOfApplicability);
            return hashCode.ToHashCode();
        }
    }
}
