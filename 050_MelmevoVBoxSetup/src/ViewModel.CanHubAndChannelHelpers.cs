/*
 * Partial ViewModel helpers that test module configuration entries against the CAN hub, decide
 * whether an IMU lever arm offset is active, and reset a VCI channel's encoding. The two module
 * predicates share one shape: the entry's VbbId must name the given external module for its unit
 * type, its serial number must equal the hub's current serial, and it must not be flagged as not
 * found.
 */
using System.ComponentModel.Composition;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.Versioning;
using System.Windows;
using GalaSoft.MvvmLight.CommandWpf;
using GalaSoft.MvvmLight.Messaging;
using Melmevo.Comms.Serial;
using Melmevo.Comms.Serial.ComPort;
using Melmevo.Comms.Serial.ComPort.ApiProtocol;
using Melmevo.DataSource;
using Melmevo.FileRoutines;
using static Melmevo.FileRoutines.MelmevoDataFile.VbbFile;
using Melmevo.Geodetics;
using Melmevo.Setup.Eeprom;
using Melmevo.Setup.ModulesBase;
using Melmevo.Setup.ModulesContract;
using Melmevo.Utilities;
using static Melmevo.Utilities.Extensions;
using Melmevo.VBox.Setup.DataTypes;
using Melmevo.VBox.Setup.Eeprom;
using Melmevo.VBox.Setup.Properties;
using static Melmevo.FileRoutines.RcfFile;

namespace Melmevo.VBox.Setup
{
    public partial class ViewModel : VBoxModule, ISupportsPitchRollCalibration, IRobotSetup, IVBoxApi, IKalmanFilter, IAdasV2, IAdas, ICanPassThrough, IRealTimeClock, IOutputConfigure, IFrontPanel,
        IBluetooth, IGetRevisions, IExternalBattery, IDebugMode, IElevationMask, ICurrentUniversalLeapSeconds, ICanHubV2, ICanHub, IVehicleDataBase, ISupportsReadOnlyModules,
        IDualAntenna, ISupportsInternalA2DCalibration, ICanBusUsage, IRobotBlend, IChannelInfo_tWheelSpeedInput, IWheelSpeedInput
    {
        #region CAN methods

        private bool IsStreamInModuleConfiguration(IVBoxApiModule m)
        {
            // Reads CanHub.SerialNumber.Value on each call, so the result follows the hub's
            // current serial. An entry marked NotFound is rejected even when its type and serial
            // match.
            return m.VbbId.IsExternalModule(m.UnitType, (ushort)ExternalModuleType.CanStreamOut) && m.SerialNumber == CanHub.SerialNumber.Value && !m.NotFound;
        }
        /// <summary>
        /// Uses the same serial number test as the stream check, on the CAN hub's unit type.
        /// </summary>
        private bool IsCanHubInModuleConfiguration(IVBoxApiModule m)
        {
            return m.VbbId.IsExternalModule(m.UnitType, (ushort)ExternalModuleSelector.CanHub) && m.SerialNumber == CanHub.SerialNumber.Value && !m.NotFound;
        }


        #endregion

        #region IKalmanFilter members

        #region Lever arm offsets

        internal static bool IsActive(ImuLeverArmOffsets offset)
        {
            // For example, IsInUse true with both signed values 0 gives false, and IsInUse true
            // with a nonzero ahead/behind value and zero right/left gives true. IsInUse false
            // gives false whatever the values are.
            return offset.IsInUse && (offset.SignedAheadBehindValue != 0 || offset.SignedRightLeftValue != 0);
        }
        #endregion

        #endregion

        #region Pitch roll functions

        /// <summary>
        /// Resets the encoding settings of a helper VCI channel.
        /// </summary>
        internal static void UpdateHelperChannel(VciChannel input)
        {
            input.Identifier = -1;
            input.Identifier = 0;
            input.Length = 1;
            input.StartBit = 0;
            ((CanModuleChannel)input).Scale = 1;
            ((CanModuleChannel)input).Offset = 0;
            // The two casts above throw InvalidCastException for a VciChannel that is not a
            // CanModuleChannel. By then Identifier, Length and StartBit have already been reset,
            // and the remaining fields are left unchanged.
            input.DataFormat = 0;
            input.DataLengthCode = 8;
            input.IsEncrypted = false;
            input.IsExtended = false;
        }
        #endregion
    }
}
