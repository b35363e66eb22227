using System;
using System.IO;
using Melmevo.VBox.Setup.Eeprom;

namespace Melmevo.VBox.Setup
{
    /// <summary>
    /// Members of the view model that the module's files call and that none of them holds, written
    /// after the VBOX 3i module's copy of the class (050), on the VBOX 4 image.
    /// </summary>
    public partial class ViewModel
    {
        /// <summary>
        /// The unit's backup settings file: one per unit, named after its serial number (unit 12345
        /// gives 12345.RCF in the backup folder).
        /// </summary>
        public string BackupFileName => Path.Combine(this.BackUpFolder, string.Format("{0}.RCF", this.SerialNumber));

        /// <summary>The unit's API requests, made to be sent on the port (<see cref="ComPort.SendRequest"/>).</summary>
        private VBoxApiRequests Api { get; } = new VBoxApiRequests();

        /// <summary>
        /// A settings file's volume restriction state, taken in place of the image's layout check:
        /// no VBOX 4 layout in the tree holds such a state, so none is taken and the file's image
        /// goes through the layout check.
        /// </summary>
        private bool TryAssignVolumeRestrictionState(byte[] fileData) => false;

        /// <summary>The robot settings are the view model's own.</summary>
        private IRobotSetup Robot => this;

        /// <summary>The wheel speed inputs' module channels (the image's Imu_WheelSpeedModuleChannel1 and 2).</summary>
        public ChannelInfo_t[] WheelSpeedModuleChannels
        {
            get => this.wheelSpeedModuleChannels;
            set => this.wheelSpeedModuleChannels = value;
        }

        VehicleEcuDataBase IWheelSpeedInput.WheelSpeedVehicleDataBase => this.wheelSpeedVehicleDataBase;

        /// <summary>
        /// The VBOX 4 image holds no CAN module table (its modules are read through the API), as the
        /// module's other CAN module members say.
        /// </summary>
        public override void GetCanLogTelemAddresses(out uint logChannels2, out uint telemetryChannels2)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// A block of the unit's memory being read: the image it is read into and whether the unit
        /// must be unlocked to read it.
        /// </summary>
        private struct State
        {
            public bool unlockRequired;

            public byte[] data;
        }
    }
}
