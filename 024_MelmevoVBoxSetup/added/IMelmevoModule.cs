using System;
using System.Collections.Generic;
using Melmevo.Comms.Serial.ComPort;

namespace Melmevo.VBox.Setup
{
    /// <summary>
    /// A unit's view model as ModuleSetup imports it: one per supported unit type, exported with
    /// <see cref="MelmevoModuleAttribute"/>.
    /// </summary>
    public interface IMelmevoModule : IDisposable
    {
        /// <summary>Unit type, the high byte of the exported unit type codes.</summary>
        byte UnitType { get; }

        /// <summary>Sub type, the low byte of the exported unit type codes.</summary>
        byte SubType { get; }

        /// <summary>True while settings are being written to the unit.</summary>
        bool IsWritingToUnit { get; }

        /// <summary>True while the module is busy with the unit (the setup UIs' disconnect waits for it).</summary>
        bool IsBusy { get; }

        /// <summary>Sets the unit type and sub type of a module created without a unit.</summary>
        void SetUnitInformation(short unitType, byte subType);

        /// <summary>The settings memory as it was read from the unit or file.</summary>
        byte[] GetOriginalEeprom();

        void SetOriginalEeprom(byte[] data);

        void SetOriginalEeprom(int address, List<byte> data);

        /// <summary>Closes the unit's log file, for units that close it at each session.</summary>
        void CloseLogFile(bool showError, ComPort port);

        /// <summary>Starts the unit's serial output again after it was connected.</summary>
        void RestartSerialComms(ComPort port);

        /// <summary>Starts the unit's serial output again when setup disconnects or closes.</summary>
        void RestartSerialCommsOnExit(ComPort port, bool isAppClosing, bool restartLogging = true);

        /// <summary>Tells the module that setup is disconnecting from it.</summary>
        void SetIsClosing();
    }
}
