/*
 * Wraps a DSP03 unit reached through a SpeedSensorModule in a MultiFunctionDisplay, which is
 * described by a CanModulesDefinition built from the unit's serial number, unit type, subtype and
 * version. The display calls back into ReadWriteData, which reads data over the stored port only
 * for read requests and only while the port is open.
 */
using System;
using Melmevo.Comms.Serial;
using Melmevo.Comms.Serial.ComPort;
using Melmevo.Core;
using static Melmevo.FileRoutines.MelmevoDataFile.VbbFile;

namespace Melmevo.VBox.Setup
{
    public class VBoxApiDsp03 : VBoxApiModuleBase
    {
        public VBoxApiDsp03(SpeedSensorModule vbox, RecordId id, ushort unitType, int serialNumber, Version version, ApiProtocol.ResponseCode code)
            : base(vbox as IVBoxApi, id, unitType, serialNumber, version, code)
        {
            // Port is stored before the display is created, so it is already set whenever
            // ReadWriteData runs.
            Port = vbox.Port;
            (byte unit, byte subType) = GetUnitAndSubtype(unitType);

            // ExtraInformation holds seven bytes: major, minor, the build's high then low byte, a
            // zero, the subtype and another zero; e.g. build 0x0102 gives 0x01, 0x02.
            Dsp03 = new MultiFunctionDisplay(ReadWriteData, vbox, new CanModulesDefinition
            {
                SerialNumber = serialNumber,
                UnitType = unit,
                ExtraInformation = new byte[]
                {
                    (byte)version.Major,
                    (byte)version.Minor,
                    (byte)(version.Build >> 8),
                    (byte)version.Build,
                    0,
                    subType,
                    0
                }
            }, vbox.Port, id: id);
        }

        public MultiFunctionDisplay Dsp03 { get; private set; }

        private ComPort Port { get; set; }

        private void ReadWriteData(object sender, ReadWriteCanChannelEventArgs e)
        {
            if (Port.IsOpen)
            {
                if (sender is MultiFunctionDisplay mfd)
                {
                    // Only Read is handled; any other request, a closed port, or a sender that is
                    // not a MultiFunctionDisplay does nothing.
                    switch (e.ReadWrite)
                    {
                        case ReadWriteConfig.Read:
                            mfd.ReadMfdDataApi(Port);
                            break;
                    }
                }
            }
        }
    }
}
