using Melmevo.DataSource;
using Melmevo.FileRoutines;
using Melmevo.Maths;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Xml.Serialization;

namespace Melmevo.TestConditions
{
    /// <summary>
    /// Contains configuration data for <see cref="Melmevo.TestConditions.CoastdownWLTPWindSpeedAndDirectionCalibration"/>.
    /// </summary>
    public class CoastdownWLTPWindSpeedAndDirectionCalibrationSettings : ConstantSpeedCalibrationBaseSettings
    {
        /// <summary>
        /// Gets the shared instance.
        /// </summary>
        [Browsable(false)]
        public static CalibrationSettings Instance => instance;
        

        /// <summary>
        /// The collector is built from this list in ClearCalibration, so edits apply from the next
        /// clear.
        /// </summary>
        [Description("List of target speeds which must all be met in both directions, in consecutive order.")]
        public List<double> TargetSpeedsKmh { get; set; } = new List<double>();

        public event EventHandler NumberOfRunsChanged;
        /// <summary>
        /// Speed tolerance setting in kilometres per hour.
        /// </summary>
        [Description("Target speed setting in kph.")]
        public override double SpeedToleranceKmh { get; set; } = 2;

        /// <summary>
        /// <para>Target speed setting in kph.</para>
        /// <para>50mph = 80.4672kph</para>
        /// </summary>
        [Description("Target speed setting in kph.")]
        public override double SpeedKmh { get; set; } = 80.4672;

        /// <summary>
        /// Advanced feature used for non-WLTP testing. Enables forcing a Kr error value as found
        /// by a non-WLTP test to improve consistency between tests without commutative latency corrections.
        /// </summary>
        /// <remarks>
        /// Value for Kr units is metres per second. Found next to the Kr value in the session settings.
        /// </remarks>
        public double? ManualKrValue { get; set; }

        /// <summary>
        /// Private so only the shared Instance exists for this settings type.
        /// </summary>
        private CoastdownWLTPWindSpeedAndDirectionCalibrationSettings()
        {
        }
        private static CalibrationSettings instance = new CoastdownWLTPWindSpeedAndDirectionCalibrationSettings();
    }
}
