using Melmevo.Core;
using Melmevo.DataTypes;
using Melmevo.Geodetics;
using Melmevo.Libraries.Nmea;
using Melmevo.Maths;
using Melmevo.Utilities;
using System;
using System.Buffers;
using System.Collections.Generic;

namespace Melmevo.Gnss.SatGen
{
    /// <summary>
    /// Generates a trajectory over time based on a set of basic parameters.
    /// </summary>
    public abstract partial class Trajectory : IDisposable
    {
        /// <summary>
        /// Conversion factor from minutes of arc to degrees.
        /// </summary>
        protected const double Min2Deg = 0.016666666666666666;

        /// <summary>
        /// Conversion factor from knots to metres per second.
        /// </summary>
        protected const double Kt2Mps = 0.5144444444444445;

        /// <summary>
        /// Conversion factor from kilometres per hour to metres per second.
        /// </summary>
        protected const double Kph2Mps = 0.2777777777777778;

        /// <summary>
        /// Array of standard sample rates usable by the Simulator, in Hz.
        /// </summary>
        protected static readonly int[] StandardSampleRates = new int[]
        {
            1, 2, 4, 5, 10, 20, 25, 50, 100
        };

        /// <summary>
        /// Error message string.
        /// </summary>
        protected const string SamplingRateErrorMessage = "Trajectory sampling rate is not one of the following:\n1, 2, 4, 5, 10, 20, 25, 50, 100 Hz";

        /// <summary>
        /// Returns the states of the trajectory at the requested timestamps.
        /// </summary>
        /// <param name="interval">The interval of time samples returned. Inclusive of the start time, but exclusive of the end time.</param>
        /// <returns>An enumerable list of sample states.</returns>
        public abstract IReadOnlyList<Pvt> GetSamples(in Range<GnssTime, GnssTimeSpan> interval);

        private Range<GnssTime, GnssTimeSpan> interval;

        /// <summary>
        /// The timestamps covered by this trajectory. The interval is inclusive of the start time,
        /// but exclusive of the end time.
        /// 
        /// Note that the end time may be MaxValue, as in the case of a trajectory that generates
        /// ongoing samples in an infinite stream, like the live UDP samples generator.
        /// </summary>
        public virtual Range<GnssTime, GnssTimeSpan> Interval
        {
            get => interval;
            protected set => interval = value;
        }

        private int sampleRate;

        private decimal sampleSpanSeconds;

        private GnssTimeSpan sampleSpan;

        private int nmeaTimestampDecimalPlaces;

        protected Trajectory()
        {
            sampleSpanSeconds = new decimal(IntConstants.ewj(7), 0, 0, false, 1);
            sampleSpan = GnssTimeSpan.OneSecond;
            nmeaTimestampDecimalPlaces = 2;
        }

        /// <summary>
        /// The sample rate of the computed trajectory. The Sample Rate can only be one of the following:
        /// 1, 2, 4, 5, 10, 20, 25, 50 and 100 Hz.
        /// </summary>
        public int SampleRate
        {
            get => sampleRate;
            protected set
            {
                if (value < 0) return;
                else if (value == 0)
                {
                    sampleSpan = GnssTimeSpan.Zero;
                    sampleRate = 0;
                    sampleSpanSeconds = 0.0m;
                }
                else
                {
                    nmeaTimestampDecimalPlaces = Geodetic.GetNmeaTimestampDecimalPlaces(value, out TimeSpan span);
                    sampleSpan = new GnssTimeSpan(span);
                    sampleRate = (int)(GnssTimeSpan.OneSecond / sampleSpan);
                    sampleSpanSeconds = sampleSpan.SecondsDecimal;
                }
            }
        }

        /// <summary>
        /// The timespan between two samples in the generated trajectory.
        /// </summary>
        public GnssTimeSpan SampleSpan => sampleSpan;

        internal decimal SampleSpanSeconds => sampleSpanSeconds;

        private string errorMessage;

        /// <summary>
        /// If the Trajectory could not generate samples due to an error with the provided parameters, or
        /// an underlying exception that was handled by the Trajectory, this value is set and is the message
        /// that describes the problem.
        /// 
        /// Setting this value also logs the message with RLLogger.
        /// </summary>
        public string ErrorMessage
        {
            get => errorMessage;
            protected set
            {
                errorMessage = value;
                if (errorMessage is not null)
                {
                    RLLogger.GetLogger().LogMessage(errorMessage);
                }
            }
        }

        /// <summary>
        /// Extrapolates a sample from two consecutive PVT samples, the given number of sample spans away
        /// from the second sample (for a non-negative offset) or from the first sample (for a negative offset).
        /// </summary>
        private protected Pvt InterpolateSample(in Pvt first, in Pvt second, in int sampleOffset)
        {
            Vector3D secondPosition = second.Ecef.Position, firstPosition = first.Ecef.Position, origin;
            GnssTime originTime;
            if (sampleOffset >= 0)
            {
                origin = secondPosition;
                originTime = second.Time;
            }
            else
            {
                origin = firstPosition;
                originTime = first.Time;
            }
            decimal offsetSeconds = SampleSpanSeconds * sampleOffset;
            Vector3D velocity = (double)SampleRate * (secondPosition - firstPosition);

            // We might be dealing with a fairly small floating point discrepancy between the two
            // ECEF values.
            if ((velocity).Magnitude() < IntConstants.ewm(133))
            {
                velocity = default;
            }

            Vector3D position = origin + velocity * (double)offsetSeconds;

            Ecef ecef = new(in position, in velocity);
            GnssTime time = originTime + GnssTimeSpan.FromSeconds(offsetSeconds);
            return new Pvt(in time, in ecef);
        }

        public string GetGGALine(in int sampleIndex,
            LeapSeconds leapSeconds = default,
            GravitationalModel gravitationalModel = default,
            in int latLongDecimalPlaces = 9,
            in int altDecimalPlaces = 6
            )
        {
            if (SampleRate == 0) return null;
            GnssTime timeOfRequestedSample = interval.Start + sampleIndex * SampleSpan;
            leapSeconds ??= LeapSeconds.Default;
            if (GetSamples(new(timeOfRequestedSample, GnssTimeSpan.Zero))?[0] is Pvt positionOfSample)
            {
                Geodetic geodetic = positionOfSample.Ecef.ToGeodetic(Datum.WGS84, Geoid.FromGravitationalModel(gravitationalModel));
                DateTime time = timeOfRequestedSample.UtcTime(leapSeconds);
                return geodetic.ToGGALine(in time, nmeaTimestampDecimalPlaces, latLongDecimalPlaces, altDecimalPlaces);
            }
            return null;
        }

        public string GetRMCLine(in int sampleIndex,
            LeapSeconds leapSeconds = default,
            GravitationalModel gravitationalModel = default,
            in int latLongDecimalPlaces = 9,
            in int headingDecimalPlaces = 3,
            in int speedDecimalPlaces = 3
            )
        {
            if (SampleRate == 0) return null;
            GnssTime timeOfRequestedSample = interval.Start + sampleIndex * SampleSpan;
            leapSeconds ??= LeapSeconds.Default;
            if (GetSamples(new(timeOfRequestedSample, GnssTimeSpan.Zero))?[0] is Pvt positionOfSample)
            {
                DateTime time = timeOfRequestedSample.UtcTime(leapSeconds);
                return positionOfSample.Ecef.ToRMCLine(in time, gravitationalModel, nmeaTimestampDecimalPlaces, latLongDecimalPlaces, headingDecimalPlaces, speedDecimalPlaces);
            }
            return null;
        }

        public string GetVTGLine(in int sampleIndex,
            GravitationalModel gravitationalModel = default,
            in int headingDecimalPlaces = 3,
            in int speedDecimalPlaces = 3
            )
        {
            if (SampleRate == 0) return null;
            GnssTime timeOfRequestedSample = interval.Start + sampleIndex * SampleSpan;
            if (GetSamples(new(timeOfRequestedSample, GnssTimeSpan.Zero))?[0] is Pvt positionOfSample)
            {
                return positionOfSample.Ecef.ToVTGLine(gravitationalModel, headingDecimalPlaces, speedDecimalPlaces);
            }
            return null;
        }

        /// <summary>
        /// Takes a velocity vector in ENU, XYZ, or NED, ECEF delta, the position of an antenna, and a scaling constant.
        /// </summary>
        /// <param name="velocity">Velocity vector in another coordinate system relative to the position of {antenna}.</param>
        /// <param name="ecefVelocity">A velocity vector in ECEF relative to the position of {antenna}.</param>
        /// <param name="antenna">An Ecef giving the position of the antenna location.</param>
        /// <param name="speed">A speed value in meters per second that the two vectors should be scaled to.</param>
        /// <param name="isUndividedDelta">True if the velocity vector is a delta per time but is not divided by time already.</param>
        private protected static Vector3D ClampVelocity(Vector3D velocity,
            in Vector3D ecefVelocity,
            in Ecef antenna,
            double speed,
            in bool isUndividedDelta)
        {
            // Do nothing if no speed is requested.
            if (speed < IntConstants.ewm(31)) return velocity;
            bool isEcef = false;
            if (velocity.Magnitude() < IntConstants.ewm(134))
            {
                if (ecefVelocity.Magnitude() > IntConstants.ewm(134))
                {
                    velocity = ecefVelocity;
                    isEcef = true;
                }
            }
            // Get the geodetic version of the ECEF.
            Geodetic geodetic = antenna.ToGeodetic();

            // The XYZ velocity will already be equal to the speed the receiver is moving. To adjust
            // the result of this XYZ to an adjusted antenna position, we need to adjust from the
            // magnitude of the receiver position to the magnitude of the antenna position.
            if (isUndividedDelta)
            {
                double receiverMag = antenna.Position.Magnitude();
                speed *= receiverMag / (receiverMag - geodetic.Altitude);
            }
            // A vector from the origin of the ECEF to the target position for the antenna to be in.
            Ecef target = new(in velocity, false);
            // We need to get a vectors of the vector at this position in NED so we can scale it isotropically.
            LocalTangentPlane ned = target.ToNed(in geodetic);
            double nedMag = ned.Magnitude2D();
            double speedToTargetRatio = speed / nedMag;
            if (IsFinite(speedToTargetRatio))
            {
                if (isEcef)
                {
                    speedToTargetRatio = Math.Clamp(speedToTargetRatio, IntConstants.ewm(134), IntConstants.ewm(23));
                }
                else
                {
                    speedToTargetRatio = Math.Clamp(speedToTargetRatio, IntConstants.ewm(31), IntConstants.ewm(26));
                }
                velocity *= speedToTargetRatio;
            }
            return velocity;
        }

        #region IDisposable Support
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {

        }
        #endregion IDisposable Support
    }
}
