namespace Melmevo.VBox.Setup
{
    using System;
    using System.Collections.Generic;
    using System.Runtime.InteropServices;

    /// <summary>
    /// The CAN module members the module base (<see cref="VBoxModule"/>) asks of this unit: the
    /// CAN module configuration held in its settings memory, the log and telemetry channel masks
    /// with their addresses in that memory, and the end of the CAN module set when it is made anew.
    /// </summary>
    public partial class VBoxIIViewModel
    {
        public override void DestroyCanModules()
        {
            // The set's handlers are the lambdas CreateCanModules attached to it; destroying the
            // set leaves them nothing to report.
            this.canModules?.Destroy();
        }

        public override CanModuleConfigurationDefinition[] GetCanModuleConfiguration() => this._model.eeprom.CanModuleConfiguration;

        /// <summary>
        /// Each entry is (log mask address, log mask, telemetry mask address, telemetry mask) of
        /// one group of channels, the addresses being the fields' places in the settings memory.
        /// </summary>
        public override List<Tuple<uint, uint, uint, uint>> GetLogTelemEepromInformation()
        {
            return new List<Tuple<uint, uint, uint, uint>>
            {
                Entry(nameof(Model.EepromDefinition.LogChannels1), this._model.eeprom.LogChannels1, nameof(Model.EepromDefinition.TelemetryChannels1), this._model.eeprom.TelemetryChannels1),
                Entry(nameof(Model.EepromDefinition.LogChannels2a), this._model.eeprom.LogChannels2a, nameof(Model.EepromDefinition.TelemetryChannels2a), this._model.eeprom.TelemetryChannels2a),
            };
        }

        private static Tuple<uint, uint, uint, uint> Entry(string logField, uint log, string telemetryField, uint telemetry) =>
            new Tuple<uint, uint, uint, uint>(
                (uint)Marshal.OffsetOf(typeof(Model.EepromDefinition), logField),
                log,
                (uint)Marshal.OffsetOf(typeof(Model.EepromDefinition), telemetryField),
                telemetry);
    }
}
