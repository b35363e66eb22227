using System;
using Melmevo.DataSource;
using Melmevo.DataTypes;
using Melmevo.FileRoutines;
using Melmevo.Maths;
using Melmevo.SessionManager;
using Melmevo.Utilities;

namespace Melmevo.TestConditions
{
    public abstract class ConstantSpeedCalibrationBaseSettings : CalibrationSettings
    {
        protected ConstantSpeedCalibrationBaseSettings()
        {
        }

        /// <summary>
        /// Only code in this assembly can set the trigger speed; outside callers read it.
        /// </summary>
        public SpeedKilometresPerHour? TriggerStartSpeed
        {
            get;
            internal set;
        }

        /// <summary>
        /// GPS Speed to be held at during calibration
        /// </summary>
        public virtual double SpeedKmh { get; set; } = 20;

        /// <summary>
        /// GPs speed tolerance required
        /// </summary>
        public virtual double SpeedToleranceKmh { get; set; } = 2;

        /// <summary>
        /// The range spans speed plus or minus tolerance, so the defaults 20 and 2 give 18 to 22
        /// km/h.
        /// </summary>
        public Range<double> CalibrationRange => new Range<double>(SpeedKmh - SpeedToleranceKmh, SpeedKmh + SpeedToleranceKmh);

        /// <summary>
        /// Time to be at required speed (within required speed tolerance) before calibration starts.
        /// </summary>
        public double SteadySpeedTimeSeconds { get; set; } = 5;

        public bool UseTrigger { get; set; } = false;
    }
}
