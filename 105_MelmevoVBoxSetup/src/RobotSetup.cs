/*
 * Wraps the robot mode read from the unit as a bindable property and forwards each change to an
 * optional callback from the owner.
 */
using System;

using Melmevo.Core;
using Melmevo.Utilities;

namespace Melmevo.VBox.Setup
{
    public class RobotSetup : BasePropertyChanged
    {
        #region Constructors

        internal RobotSetup(float mode, Action<string> propertyHasChanged)
        {
            PropertyHasChanged = propertyHasChanged;

            // The raw float is byte-swapped and then converted by Convert.ToInt32, which rounds to
            // nearest; a value not defined in RobotSetupMode falls back to Manual.
            int m = Convert.ToInt32(Maths.ByteSwap(mode));
            this.mode = Enum.IsDefined(typeof(RobotSetupMode), m) ? (RobotSetupMode)m : RobotSetupMode.Manual;
        }

        #endregion

        #region Properties

        public RobotSetupMode Mode
        {
            get
            {
                return mode;
            }
            set
            {
                mode = value;
                RaiseNewPropertyChangedEvent(nameof(Mode));
            }
        }

        #endregion

        #region Private methods and properties

        private Action<string> PropertyHasChanged { get; set; }

        /// <summary>
        /// Raises PropertyChanged first, then calls the owner's callback when one was given; a null
        /// callback is skipped.
        /// </summary>
        private void RaiseNewPropertyChangedEvent(string propertyName)
        {
            RaisePropertyChanged(propertyName);

            if(PropertyHasChanged != null)
            {
                PropertyHasChanged(propertyName);
            }
        }

        #endregion

        #region Private member variables

        private RobotSetupMode mode;

        #endregion
    }
}
