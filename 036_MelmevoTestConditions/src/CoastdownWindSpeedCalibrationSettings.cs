/*
 * Holds the single shared settings object for the coastdown wind calibration, with defaults for
 * target speed, speed tolerance, legacy averaging and run count, and tells listeners when the run
 * count changes.
 */
using System;

namespace Melmevo.TestConditions
{
    public class CoastdownWindSpeedCalibrationSettings : ConstantSpeedCalibrationBaseSettings
    {
        #region Events

        /// <summary>
        /// Raised only when NumberOfRuns changes to a different value, with null event data.
        /// </summary>
        public event EventHandler NumberOfRunsChanged;

        #endregion

        #region Member Variables

        private static CalibrationSettings instance = new CoastdownWindSpeedCalibrationSettings();

        #endregion Member Variables

        #region Constructors

        private CoastdownWindSpeedCalibrationSettings()
        {
        }

        #endregion

        #region Properties

        public static CalibrationSettings Instance
        {
            get { return instance; }
        }

        public bool LegacyMode { get; set; } = true;

        public override double SpeedKmh { get; set; } = 80.4672;

        public override double SpeedToleranceKmh { get; set; } = 2;

        private int numberofruns = 2;
        public int NumberOfRuns
        {
            get
            {
                return numberofruns;
            }
            set      
            {
                // Assigning the current value does nothing. A new value is stored before the event
                // fires, so handlers that rebuild the collector read the new count.
                if(numberofruns != value)
                {
                    numberofruns = value;
                    NumberOfRunsChanged?.Invoke(this, null);
                }
            }
        }

        #endregion
    }
}
