using System;
using System.ComponentModel;
using Melmevo.Core;
using Melmevo.Utilities;
using static Melmevo.VBox.Setup.Model;

namespace Melmevo.VBox.Setup
{
    /// <summary>
    /// Tailgate test timing settings, with backup and restore during an edit.
    /// </summary>
    public class PowerBackDoorTest : BasePropertyChanged, IEditableObject
    {
        #region Private Fields

        private double calibrationTimeout;
        private double abortCalibrationTimeout;
        private double messageDisplayTime;
        private Func<double, double, double> CheckForMinimumValue = (double value, double minimum) =>
        {
            return value < minimum ? minimum : value;
        };
        #endregion Private Fields

        #region Public Constructors

        public PowerBackDoorTest(EepromDefinition eeprom)
        {
            this.CalibrationTimeout = eeprom.PowerBackDoorCalibrationTimeout;
            this.AbortCalibrationTimeout = eeprom.PowerBackDoorAbortCalibrationTimeout;
            this.MessageDisplayTime = eeprom.CalibrateBackDoorMessageDisplayTime;
        }
        #endregion Public Constructors

        #region Public Properties

        public double CalibrationTimeout
        {
            get
            {
                return calibrationTimeout;
            }
            set
            {
                // Setting 0 always re-enters, so a 0 becomes the 2.0 minimum. The stored value is
                // rounded to 3 decimals before the clamp.
                if (value != calibrationTimeout || value == 0)
                {
                    calibrationTimeout = Maths.Round(value, 3);
                    RaisePropertyChanged(nameof(CalibrationTimeout));
                    // This recursive call clamps to at least 2.0 seconds. Values at or above the
                    // minimum end the recursion on the next call.
                    CalibrationTimeout = CheckForMinimumValue(Maths.Round(value, 3), 2.0);
                }
            }
        }

        public double AbortCalibrationTimeout
        {
            get
            {
                return abortCalibrationTimeout;
            }
            set
            {
                // This follows the same pattern as CalibrationTimeout, with the same 2.0 minimum.
                if (value != abortCalibrationTimeout || value == 0)
                {
                    abortCalibrationTimeout = Maths.Round(value, 3);
                    RaisePropertyChanged(nameof(AbortCalibrationTimeout));
                    AbortCalibrationTimeout = CheckForMinimumValue(Maths.Round(value, 3), 2.0);
                }
            }
        }

        public double MessageDisplayTime
        {
            get
            {
                // Always reads 0, whatever was set. The setter also forces the stored value to 0.
                return 0;
            }
            set
            {
                if (value != messageDisplayTime)
                {
                    value = 0;
                    messageDisplayTime = Maths.Round(value, 3);
                    RaisePropertyChanged(nameof(MessageDisplayTime));
                    MessageDisplayTime = CheckForMinimumValue(value, 0.0);
                }
            }
        }

        #endregion Public Properties

        #region Private Properties

        /// <summary>
        /// Gets or sets a value indicating whether this object is being editted via edit view
        /// </summary>
        private bool IsEditing
        {
            get; set;
        }

        /// <summary>
        /// Gets or sets value of CalibrationTimeout at the start of being editted, backup value if we want to cancel the edit state
        /// </summary>
        private double CalibrationTimeoutCopy
        {
            get; set;
        }
     
        /// <summary>
        /// Gets or sets value of AbortCalibrationTimeout at the start of being editted, backup value if we want to cancel the edit state
        /// </summary>
        private double AbortCalibrationTimeoutCopy
        {
            get; set;
        }

        /// <summary>
        /// Gets or sets value of MessageDisplayTime at the start of being editted, backup value if we want to cancel the edit state
        /// </summary>
        private double MessageDisplayTimeCopy
        {
            get; set;
        }

        #endregion Private Properties

        #region Public Methods

        /// <summary>
        /// Begins an editting session, backing up the current values
        /// </summary>
        public void BeginEdit()
        {
            if (!IsEditing)
            {
                IsEditing = true;
                this.CalibrationTimeoutCopy = this.CalibrationTimeout;
                this.AbortCalibrationTimeoutCopy = this.AbortCalibrationTimeout;
                // The backup is always 0 because of the getter, so cancel restores 0.
                this.MessageDisplayTimeCopy = this.MessageDisplayTime;
            }
        }

        /// <summary>
        /// Ends an editting session, reverting back to the start of the editing session
        /// </summary>
        public void CancelEdit()
        {
            if (IsEditing)
            {
                // Restoring through the setters raises change events and reapplies the minimums.
                CalibrationTimeout = this.CalibrationTimeoutCopy;
                AbortCalibrationTimeout = this.AbortCalibrationTimeoutCopy;
                MessageDisplayTime = this.MessageDisplayTimeCopy;

                IsEditing = false;
            }
        }

        /// <summary>
        /// ENds an editing session, ignoring any back up values
        /// </summary>
        public void EndEdit()
        {
            if (IsEditing)
            {
                IsEditing = false;
            }
        }

        #endregion Public Methods
    }
}
