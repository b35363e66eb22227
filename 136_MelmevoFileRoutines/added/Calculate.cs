using System;
using Melmevo.Core;
using Melmevo.DataSource;

namespace Melmevo.FileRoutines
{
    /// <summary>
    /// Works out the calculated channels of a sample from the one before it: elapsed time,
    /// distance and accelerations. Speeds are km/h, headings degrees, times seconds.
    /// </summary>
    public static class Calculate
    {
        private const double KmhToMs = 1.0 / 3.6;
        private const double G = 9.80665;

        /// <summary>The previous elapsed time plus one sample interval.</summary>
        public static TimeSeconds ElapsedTime(TimeSeconds previous, double sampleInterval)
        {
            return (double)previous + sampleInterval;
        }

        /// <summary>
        /// Adds the real UTC step while the GPS is valid (satellites above 0) and the vehicle moves
        /// at or above minimumSpeed; otherwise, e.g. across a pause of a log-when-moving file, only
        /// one sample interval is added.
        /// </summary>
        public static TimeSeconds ElapsedTime(TimeSeconds previous, double sampleInterval, DataNowAndThen utcTime, byte satellites, SpeedKilometresPerHour speed, SpeedKilometresPerHour minimumSpeed)
        {
            double step = utcTime.Now - utcTime.Old;
            if (satellites > 0 && step > 0 && (double)speed >= (double)minimumSpeed)
                return (double)previous + step;
            return ElapsedTime(previous, sampleInterval);
        }

        /// <summary>Speed change over the time step, in g; 0 for a step of 0 or less.</summary>
        public static AccelerationG LongitudinalAcceleration(DataNowAndThen speedKmh, double timeStep)
        {
            return timeStep > 0 ? (speedKmh.Now - speedKmh.Old) * KmhToMs / timeStep / G : 0.0;
        }

        public static AccelerationG LongitudinalAcceleration(DataNowAndThen speedKmh, DataNowAndThen time)
        {
            return LongitudinalAcceleration(speedKmh, time.Now - time.Old);
        }

        /// <summary>Vertical velocity change (km/h) over the time step, in g.</summary>
        public static AccelerationG VerticalAcceleration(DataNowAndThen verticalVelocityKmh, double timeStep)
        {
            return LongitudinalAcceleration(verticalVelocityKmh, timeStep);
        }

        public static AccelerationG VerticalAcceleration(DataNowAndThen verticalVelocityKmh, DataNowAndThen time)
        {
            return LongitudinalAcceleration(verticalVelocityKmh, time.Now - time.Old);
        }

        /// <summary>
        /// Speed times heading rate, in g. The heading change is taken the short way round, so
        /// 359 to 1 degree is a turn of +2 degrees.
        /// </summary>
        public static AccelerationG LateralAcceleration(DataNowAndThen headingDegrees, double timeStep, SpeedKilometresPerHour speed)
        {
            if (timeStep <= 0) return 0.0;
            double turn = headingDegrees.Now - headingDegrees.Old;
            turn = ((turn % 360) + 540) % 360 - 180;
            return (double)speed * KmhToMs * (turn * Math.PI / 180.0 / timeStep) / G;
        }

        public static AccelerationG LateralAcceleration(DataNowAndThen headingDegrees, DataNowAndThen time, SpeedKilometresPerHour speed)
        {
            return LateralAcceleration(headingDegrees, time.Now - time.Old, speed);
        }

        public static DistanceMetres Distance(DistanceMetres previous, DataNowAndThen speedKmh, DataNowAndThen time)
        {
            return Distance(previous, speedKmh, time.Now - time.Old);
        }

        /// <summary>Previous height plus the mean vertical velocity (km/h) over the step times the step.</summary>
        public static DistanceMetres RelativeHeight(DistanceMetres previous, DataNowAndThen verticalVelocityKmh, DataNowAndThen time)
        {
            return Distance(previous, verticalVelocityKmh, time.Now - time.Old);
        }

        /// <summary>
        /// Heading change per second, in degrees per second, taken the short way round (359 to 1
        /// degree is +2 degrees); 0 for a step of 0 or less.
        /// </summary>
        public static double GetYawRateFromHeading(double headingDegrees, double previousHeadingDegrees, double timeStep)
        {
            if (timeStep <= 0) return 0.0;
            double turn = headingDegrees - previousHeadingDegrees;
            turn = ((turn % 360) + 540) % 360 - 180;
            return turn / timeStep;
        }

        /// <summary>Previous distance plus the mean speed over the step times the step.</summary>
        public static DistanceMetres Distance(DistanceMetres previous, DataNowAndThen speedKmh, double timeStep)
        {
            if (timeStep <= 0) return previous;
            return (double)previous + (speedKmh.Now + speedKmh.Old) / 2.0 * KmhToMs * timeStep;
        }

        /// <summary>
        /// Previous distance plus the distance covered from the old speed under a constant
        /// acceleration: v0·t + a·t²/2.
        /// </summary>
        public static DistanceMetres Distance(DistanceMetres previous, DataNowAndThen speedKmh, double timeStep, AccelerationG acceleration)
        {
            if (timeStep <= 0) return previous;
            return (double)previous + speedKmh.Old * KmhToMs * timeStep + 0.5 * (double)acceleration * G * timeStep * timeStep;
        }

        /// <summary>
        /// Fills ParsedData.CalculatedData with the channels asked for, line by line, from the
        /// loaded speed, heading and time.
        /// </summary>
        internal static void AddCalculatedChannels(MelmevoDataFile.ParsedData file, MelmevoDataFile.RequiredCalculatedChannel required)
        {
            var data = file.Data;
            var calc = file.CalculatedData ?? (file.CalculatedData = new MelmevoDataFile.ParsedData.CalculatedDataSet());
            bool Wants(MelmevoDataFile.RequiredCalculatedChannel r) => (required & r) == r;
            int count = file.Details.LineCount;
            if (data.UtcTime == null || data.UtcTime.Count != count) return;
            bool haveSpeed = data.SpeedKilometresPerHour != null && data.SpeedKilometresPerHour.Count == count;
            bool haveHeading = data.Heading != null && data.Heading.Count == count;

            if (Wants(MelmevoDataFile.RequiredCalculatedChannel.Elapsedtime)) calc.ElapsedTimeSeconds = new System.Collections.Generic.List<TimeSeconds>(count);
            if (haveSpeed && Wants(MelmevoDataFile.RequiredCalculatedChannel.Distance)) calc.DistanceMetres = new System.Collections.Generic.List<DistanceMetres>(count);
            if (haveSpeed && Wants(MelmevoDataFile.RequiredCalculatedChannel.LongitudinalAcceleration)) calc.LongitudinalAcceleration = new System.Collections.Generic.List<AccelerationG>(count);
            if (haveSpeed && haveHeading && Wants(MelmevoDataFile.RequiredCalculatedChannel.LateralAcceleration)) calc.LateralAcceleration = new System.Collections.Generic.List<AccelerationG>(count);
            if (haveSpeed && haveHeading && Wants(MelmevoDataFile.RequiredCalculatedChannel.CombinedAcceleration)) calc.CombinedAcceleration = new System.Collections.Generic.List<AccelerationG>(count);

            double elapsed = 0, distance = 0;
            for (int i = 0; i < count; i++)
            {
                double dt = i == 0 ? 0 : Math.Max(0, data.UtcTime[i] - data.UtcTime[i - 1]);
                elapsed += dt;
                calc.ElapsedTimeSeconds?.Add(elapsed);
                if (!haveSpeed) continue;
                var speed = new DataNowAndThen(data.SpeedKilometresPerHour[i], i == 0 ? data.SpeedKilometresPerHour[0] : data.SpeedKilometresPerHour[i - 1]);
                distance = Distance(distance, speed, dt);
                calc.DistanceMetres?.Add(distance);
                double lon = LongitudinalAcceleration(speed, dt);
                calc.LongitudinalAcceleration?.Add(lon);
                if (!haveHeading) continue;
                double lat = LateralAcceleration(new DataNowAndThen(data.Heading[i], i == 0 ? data.Heading[0] : data.Heading[i - 1]), dt, data.SpeedKilometresPerHour[i]);
                calc.LateralAcceleration?.Add(lat);
                calc.CombinedAcceleration?.Add(Math.Sqrt(lon * lon + lat * lat));
            }
        }
    }
}
