/*
 * Exposes a robot mode decoded from a float. It falls back to Disabled for unknown values and
 * reports each Mode change through the inherited property-changed event and a callback given at
 * construction.
 */
using Melmevo.Utilities;
using System;

#pragma warning disable SA1649 // File name should match first type name

namespace Melmevo.VBox.Setup
{
    public class RobotSetup : BasePropertyChanged
#pragma warning restore SA1649 // File name should match first type name
    {
        private RobotSetupMode mode;

        internal RobotSetup(float mode, Action<string> propertyHasChanged)
        {
            PropertyHasChanged = propertyHasChanged;
            // Any result that is not a declared RobotSetupMode member becomes Disabled. The field
            // is set directly, so construction raises no notification.
            int modeInt = Convert.ToInt32(Core.Maths.ByteSwap(mode));
            this.mode = Enum.IsDefined(typeof(RobotSetupMode), modeInt) ? (RobotSetupMode)modeInt : RobotSetupMode.Disabled;
        }

        public RobotSetupMode Mode
        {
            get => this.mode;
            set
            {
                this.mode = value;
                RaiseNewPropertyChangedEvent("Mode");
            }
        }

        private Action<string> PropertyHasChanged { get; set; }

        private void RaiseNewPropertyChangedEvent(string propertyName)
        {
            RaisePropertyChanged(propertyName);
            // The base event fires first. A null callback is simply skipped.
            PropertyHasChanged?.Invoke(propertyName);
        }
    }
}
