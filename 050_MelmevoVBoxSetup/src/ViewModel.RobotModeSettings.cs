/*
 * Configures the setup view model for the robot-control modes named ABD, Humanetics and Elririx,
 * and checks whether the current CAN setup matches them. Each Set method first checks the unit's
 * capabilities (RTCMv3, serial IMU, DGPS baud rates, DSP channel-pair capacity) and returns false
 * before writing anything if a check fails. When the checks pass, it writes the robot mode into
 * _model.eeprom.RobotConfig, sets GPS, logging and Kalman filter options, and then hands a list of
 * CAN transmit identifiers to SetCanOptions and, for most modes, a list of pass-through entries to
 * SetImuAndCanPassThrough. AreCanOptionsCorrect and IsImuAndCanPassThroughCorrect take lists of
 * the same shapes and report whether the hardware setup currently matches them.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using Melmevo.Core;
using Melmevo.CanPackage;
using Melmevo.DataSource;
using Melmevo.Geodetics;
using Melmevo.VBox.Setup.Eeprom;
using Melmevo.Setup.ModulesBase;
using Melmevo.Setup.ModulesContract;
using Melmevo.Utilities;
using Melmevo.Utilities.Win;
using Melmevo.Libraries.Adas;
using Melmevo.Libraries.Adas.DataTypes;
using Melmevo.FileRoutines;
using Melmevo.FileRoutines.MelmevoDataFile;
using Melmevo.VBox.Setup.DataTypes;
using RecordId = Melmevo.FileRoutines.MelmevoDataFile.VbbFile.RecordId;

namespace Melmevo.VBox.Setup
{
  public partial class ViewModel : VBoxModule, ISupportsPitchRollCalibration, IRobotSetup, IVBoxApi, IKalmanFilter, IAdasV2, IAdas, ICanPassThrough, IRealTimeClock, IOutputConfigure, IFrontPanel, IBluetooth, IGetRevisions, IExternalBattery, IDebugMode, IElevationMask, ICurrentUniversalLeapSeconds, ICanHubV2, ICanHub, IVehicleDataBase, ISupportsReadOnlyModules, IDualAntenna, ISupportsInternalA2DCalibration, ICanBusUsage, IRobotBlend, IChannelInfo_tWheelSpeedInput, IWheelSpeedInput
  {
    /// <summary>
    /// Every false return happens before any setting is written: Disable, a missing capability or
    /// an unhandled vehicle type leaves the model untouched. A sub-mode that no case handles falls
    /// through to true and changes nothing.
    /// </summary>
    private Boolean SetAbd(RobotSubMode subMode, RobotVehicleType vehicleType, bool userHasCancelledChanges)
    {
      if (subMode == RobotSubMode.Disable) return false; // Leave as it is. Do nothing

      switch (subMode)
      {
        case RobotSubMode.SimpleServerMode:
          // Simple server mode needs both RTCMv3 support and a serial IMU; otherwise it returns
          // false.
          if (IsRtcmv3Supported && IsSerialImuConnected)
          {
            // The EEPROM stores the robot mode as a float, so the enum value is converted.
            _model.eeprom.RobotConfig.Mode = Convert.ToSingle(EepromRobots.SimpleServerMode);
            if (!IsVBox3iAdas)
              Gps.Optimisation = GpsOptimisation.ReacquisitionWithPositionHold;
            LogOptions.LogRate = LogRate.Hz10;
            Gps.Dgps.Mode = DgpsMode.Rtcm;
            KalmanFilter.IsImuInUse = true;
            KalmanFilter.RoofMountOptions.IsInUse = true;
            RobotBlend = true;
            if (!IsVBox3iAdas)
              KalmanFilter.RoofMountOptions.IsAdasLowDynamicsMode = true;

            // Hardwired passenger mode uses the same eight identifiers; complex server mode uses
            // them without 0x323.
            SetCanOptions(true, new List<UInt32>
            {
              0x306/*774*/, 0x307/*775*/, 0x308/*776*/, 0x309/*777*/,
              0x314/*788*/, 0x323/*803*/, 0x324/*804*/, 0x32b/*811*/
            },
              userHasCancelledChanges);

            // Each tuple holds a pass-through CAN identifier, an extended-frame flag (false means
            // a standard frame) and the (record, channel) pairs that frame carries. Here CoV
            // channels 0–6 are packed into 0x600–0x603, and 0x601 also carries GPS channel 6.
            SetImuAndCanPassThrough(true, new List<(UInt32, Boolean, List<(RecordId Id, Byte Channel)> Channels)>
            {
              (0x600/*1536*/, false, new List<(RecordId Id, Byte Channel)>  {(RecordId.vmRoadHeaderIDCoV, 0), (RecordId.vmRoadHeaderIDCoV, 1)}),
              (0x601/*1537*/, false, new List<(RecordId Id, Byte Channel)>  {(RecordId.vmRoadHeaderIDCoV, 2), (RecordId.vmRoadHeaderIDGPS, 6)}),
              (0x602/*1538*/, false, new List<(RecordId Id, Byte Channel)> {(RecordId.vmRoadHeaderIDCoV, 4), (RecordId.vmRoadHeaderIDCoV, 5)}),
              (0x603/*1539*/, false, new List<(RecordId Id, Byte Channel)> {(RecordId.vmRoadHeaderIDCoV, 6)}),
            });
          }
          else return false;

          break;

        case RobotSubMode.ComplexServerMode:

          // imuModule stays null when the IMU is invalid or is the CoV record; the channel loop
          // below is guarded by the same condition.
          IVBoxApiModule imuModule = null;
          if (IsImuValid && ImuId != RecordId.vmRoadHeaderIDCoV)
          {
            // First throws if no module has ImuId as its VbbId.
            imuModule = Modules.First(m => m.VbbId == ImuId);
            // Rejects the mode before anything is written if sending this IMU's channel pairs over
            // CAN would exceed the DSP pair limit.
            if (!CanEnableRequiredChannels(imuModule))
              return false;
          }

          _model.eeprom.RobotConfig.Mode = Convert.ToSingle(EepromRobots.ComplexServerMode);
          if (!IsVBox3iAdas)
            Gps.Optimisation = GpsOptimisation.ReacquisitionWithPositionHold;
          LogOptions.LogRate = LogRate.Hz10;

          SetCanOptions(true, new List<UInt32>
          {
            0x306/*774*/, 0x307/*775*/, 0x308/*776*/, 0x309/*777*/,
            0x314/*788*/, 0x324/*804*/, 0x32b/*811*/
          },
            userHasCancelledChanges);

          if (IsImuValid && ImuId != RecordId.vmRoadHeaderIDCoV)
          {
            // Turns on logging and CAN output for every channel of the external IMU, which uses up
            // the pair capacity checked above.
            foreach (VBoxApiChannelBase cp in imuModule.Channels)
            {
              cp.IsBeingLogged = true;
              cp.IsBeingSentOverCan = true;
            }
          }
          // Unlike simple server mode, this passes false first, and the entries refer to the
          // external IMU's record instead of CoV.
          SetImuAndCanPassThrough(false, new List<(UInt32, bool, List<(RecordId Id, byte Channel)> Channels)>
          {
            (0x600/*1536*/, false, new List<(RecordId Id, Byte Channel)>  {(ImuId, 0), (ImuId, 1)}),
            (0x601/*1537*/, false, new List<(RecordId Id, Byte Channel)> {(ImuId, 2), (RecordId.vmRoadHeaderIDGPS, 6)}),
            (0x602/*1538*/, false, new List<(RecordId Id, Byte Channel)> {(ImuId, 4), (ImuId, 5)}),
            (0x603/*1539*/, false, new List<(RecordId Id, Byte Channel)> { (ImuId, 6)})
          });
          break;


        case RobotSubMode.HardwiredMode:
          switch (vehicleType)
          {
            case RobotVehicleType.Passenger:
              {
                // Passenger hardwired mode needs RTCMv3 but, unlike simple server mode, no serial
                // IMU.
                if (!IsRtcmv3Supported)
                  return false;

                _model.eeprom.RobotConfig.Mode = Convert.ToSingle(EepromRobots.HardwireMode);
                if (!IsVBox3iAdas)
                  Gps.Optimisation = GpsOptimisation.ReacquisitionWithPositionHold;
                LogOptions.LogRate = LogRate.Hz10;
                Gps.Dgps.Mode = DgpsMode.Rtcm;
                KalmanFilter.IsImuInUse = true;
                KalmanFilter.RoofMountOptions.IsInUse = true;
                RobotBlend = true;
                if (!IsVBox3iAdas)
                  KalmanFilter.RoofMountOptions.IsAdasLowDynamicsMode = true;

                // Always passes false for userHasCancelledChanges, whatever the caller supplied.
                SetCanOptions(true, new List<UInt32>
                {
                  0x306/*774*/, 0x307/*775*/, 0x308/*776*/, 0x309/*777*/,
                  0x314/*788*/, 0x323/*803*/, 0x324/*804*/, 0x32b/*811*/
                },
                 false);

                SetImuAndCanPassThrough(true, new List<(UInt32 Protocol, Boolean IsExtended, List<(RecordId Id, Byte Channel)> Channels)>
                {
                  (0x600/*1536*/, false, new List<(RecordId, Byte)>  {(RecordId.vmRoadHeaderIDCoV, 0), (RecordId.vmRoadHeaderIDCoV, 1)}),
                  (0x601/*1537*/, false, new List<(RecordId, Byte)> {(RecordId.vmRoadHeaderIDCoV, 2), (RecordId.vmRoadHeaderIDGPS, 6)}),
                  (0x602/*1538*/, false, new List<(RecordId, Byte)> {(RecordId.vmRoadHeaderIDCoV, 4), (RecordId.vmRoadHeaderIDCoV, 5)}),
                  (0x603/*1539*/, false, new List<(RecordId, Byte)> {(RecordId.vmRoadHeaderIDCoV, 6)})
                });

                // Rebuilds the ADAS setup from scratch so that exactly one target exists, and its
                // only vehicle point is the robot's pedestrian collision point. Clearing first
                // stops points from an earlier setup from surviving.
                Adas.CurrentAdasModeNewFormat = AdasMode.PedestrianTarget;

                Adas.SubjectVehicle.VehiclePoints.Clear();
                Adas.SubjectVehicle.LineReferencePoints.Clear();
                Adas.VBoxTargets.Targets.Clear();

                Adas.VBoxTargets.Targets.Add(new VBoxTarget());

                Adas.VBoxTargets.Targets.Last().VehiclePoints.Add(
                  new AdasPoint(Robot.AbdPedestrianCollisionPoint.X,
                  Robot.AbdPedestrianCollisionPoint.Y,
                  Robot.AbdPedestrianCollisionPoint.Z));

                // The same collision point goes into the EEPROM pedestrian offset as floats: X to
                // xLng, Y to yLat, Z to zUp.
                _model.eeprom.RobotConfig.PedestrianOffset.xLng = Convert.ToSingle(Robot.AbdPedestrianCollisionPoint.X);
                _model.eeprom.RobotConfig.PedestrianOffset.yLat = Convert.ToSingle(Robot.AbdPedestrianCollisionPoint.Y);
                _model.eeprom.RobotConfig.PedestrianOffset.zUp = Convert.ToSingle(Robot.AbdPedestrianCollisionPoint.Z);
                break;
              }
            case RobotVehicleType.Truck:
              {
                // The truck variant has no capability check. It turns off the dual antenna when
                // present and stops using the IMU.
                _model.eeprom.RobotConfig.Mode = Convert.ToSingle(EepromRobots.HardwireMode);
                if (!IsVBox3iAdas)
                  Gps.Optimisation = GpsOptimisation.ReacquisitionWithPositionHold;
                LogOptions.LogRate = LogRate.Hz10;
                if (DualAntenna != null)
                  DualAntenna.IsEnabled = false;
                KalmanFilter.IsImuInUse = false;

                SetCanOptions(false, new List<UInt32>
                {
                  0x308/*776*/, 0x309/*777*/, 0x314/*788*/, 0x324/*804*/, 0x32b/*811*/
                }, false);

                // Vehicle-to-vehicle mode with one target, numbered 1.
                Adas.CurrentAdasModeNewFormat = AdasMode.VehicleToVehicleTarget;
                Adas.TargetModeSettings.TotalNumberOfTargets = 1;
                Adas.TargetModeSettings.TargetNumber = 1;

                // Configure the invalid ref pos channels.
                if (this?.Modules?.Count > 0)
                {
                  // First throws if no module carries the CAN record id.
                  IVBoxApiModule canModule = this.Modules.First(m => m.VbbId == RecordId.vmRoadHeaderIDCAN);

                  // Resets only channels with identifier 0x647 whose names are exactly RefX_pos or
                  // RefY_pos (ordinal, so case-sensitive).
                  canModule.Channels.Where(c =>
                    c is VBoxApiCan02Channel can02Channel && can02Channel.Identifier == 0x647 &&
                    (string.Equals(can02Channel.Name, "RefX_pos", StringComparison.Ordinal) ||
                     string.Equals(can02Channel.Name, "RefY_pos", StringComparison.Ordinal))).ForEach(c => c.Reset(RecordId.vmRoadHeaderIDCAN, true));

                  // Configure the Target vehicle Reference GPS position if any channels are not enabled.
                  Boolean allocationChanged = false;
                  // Makes two passes, j = 0 then 1, each giving one CAN channel to
                  // ConfigureKalmanFilterXandY with j as its second argument; i keeps the index of
                  // the last channel used.
                  for (Int32 i = -1, j = 0; j < 2; j++)
                  {
                    // Takes only the first channel not configured OK. Cast throws
                    // InvalidCastException if that channel is not a VBoxApiCan02Channel.
                    foreach (VBoxApiCan02Channel c in canModule.Channels.Where(c => !c.IsConfiguredOk).Cast<VBoxApiCan02Channel>())
                    {
                      ConfigureKalmanFilterXandY(c, j);
                      i = canModule.Channels.IndexOf(c);
                      allocationChanged = true;
                      break;
                    }
                    // allocationChanged is never reset, so this fallback runs only while no pass
                    // has found an unconfigured channel. Example with none unconfigured: pass 0
                    // moves i from -1 to 0 and uses channel 0; pass 1 moves i to 1 and uses
                    // channel 1.
                    if (!allocationChanged)
                    {
                      i = i < canModule.Channels.Count ? ++i : 0;
                      ConfigureKalmanFilterXandY((VBoxApiCan02Channel)canModule.Channels[i], j);
                    }
                  }
                }
              }
              break;
            default:
              return false;
          }

          break;
      }

      return true;
    }

    /// <summary>
    /// Returns false with nothing changed for Disable, for a unit without RTCMv3, or when the DGPS
    /// cannot run at NineHundred baud. Any other sub-mode not handled below returns true and
    /// changes nothing.
    /// </summary>
    private Boolean SetHumanetics(RobotSubMode subMode, Boolean userHasCancelledChanges)
    {
      if (subMode == RobotSubMode.Disable || !IsRtcmv3Supported || !Gps.Dgps.AvailableBaudRates.Contains(DgpsBaudRate.NineHundred))
      {
        return false;
      }

      switch (subMode)
      {
        case RobotSubMode.HumaneticsSimpleServerMode:
        case RobotSubMode.HumaneticsHardwiredMode:
          // Writes the mode as plain numbers, 3 for hardwired and 2 for simple server, not through
          // EepromRobots.
          _model.eeprom.RobotConfig.Mode = subMode == RobotSubMode.HumaneticsHardwiredMode ? Convert.ToSingle(3) : Convert.ToSingle(2);
          if (!IsVBox3iAdas)
            Gps.Optimisation = GpsOptimisation.ReacquisitionWithPositionHold;
          LogOptions.LogRate = LogRate.Hz10;
          Gps.Dgps.Mode = DgpsMode.Rtcm;
          Gps.Dgps.BaudRate = DgpsBaudRate.NineHundred;
          KalmanFilter.IsImuInUse = true;
          KalmanFilter.RoofMountOptions.IsInUse = subMode == RobotSubMode.HumaneticsHardwiredMode; // Just for hardwired mode
          RobotBlend = subMode == RobotSubMode.HumaneticsHardwiredMode; // Just for hardwired mode
          if (!IsVBox3iAdas)
            KalmanFilter.RoofMountOptions.IsAdasLowDynamicsMode = true;

          // ORs in the bit worth 2 and keeps the other status bits; hardwired mode neither sets
          // nor clears it.
          if (subMode == RobotSubMode.HumaneticsSimpleServerMode)
            _model.eeprom.ImuIntegrationSettings.StatusBits |= 2;

          // Only three transmit identifiers, and no pass-through is configured for Humanetics.
          SetCanOptions(true, new List<UInt32>
          {
            0x308/*776*/, 0x309/*777*/, 0x314/*788*/
          },
           userHasCancelledChanges);

          break;
      }

      return true;
    }

    /// <summary>
    /// Elririx has one configuration and needs only RTCMv3. Unlike the ABD modes, it sets no
    /// roof-mount use flag and leaves GPS position hold to the VBox3i ADAS check.
    /// </summary>
    private Boolean SetElririx(Boolean userHasCancelledChanges)
    {
      if (!IsRtcmv3Supported) return false;

      _model.eeprom.RobotConfig.Mode = Convert.ToSingle(EepromRobots.ElririxIsWaypoint);
      if (!IsVBox3iAdas)
        Gps.Optimisation = GpsOptimisation.ReacquisitionWithPositionHold;
      LogOptions.LogRate = LogRate.Hz10;
      Gps.Dgps.Mode = DgpsMode.Rtcm;
      KalmanFilter.IsImuInUse = true;
      RobotBlend = true;
      if (!IsVBox3iAdas)
        KalmanFilter.RoofMountOptions.IsAdasLowDynamicsMode = true;

      SetCanOptions(true, new List<UInt32>
      {
        0x314/*788*/, 0x329/*809*/, 0x32a/*810*/
      }, userHasCancelledChanges);

      // Elririx passes through only one entry, identifier 0x600, which carries CoV channel 1.
      SetImuAndCanPassThrough(true, new List<(UInt32, Boolean, List<(RecordId Id, byte Channel)> Channels)>
      {
        (0x600/*1536*/, false, new List<(RecordId Id, Byte Channel)>  {(RecordId.vmRoadHeaderIDCoV, 1)})
      });
      return true;
    }

    /// <summary>
    /// Adds the paired channels already sent over CAN across all modules to this module's pairs not
    /// yet sent, and requires the total to be strictly below the DSP limit. Modules with null
    /// PairedChannels count as 0. Example: limit 10, 6 already sent, 3 new gives 9 &lt; 10, so
    /// true; 4 new gives 10, so false.
    /// </summary>
    private Boolean CanEnableRequiredChannels(IVBoxApiModule module) =>
      modules.Sum(m => m.PairedChannels?.Sum(pc => pc.IsBeingSentOverCan ? 1 : 0) ?? 0) + module.PairedChannels.Sum(pc => pc.IsBeingSentOverCan ? 0 : 1) < MaximumNumberOfChannelPairsThatCanBeSentToDsp03;

    /// <summary>
    /// True only when the CAN bus hardware setup is right and every required transmit identifier is
    /// in use at its default identifier. The hub is checked only when asked and when a hub serial
    /// number is present; otherwise the VBox's own CAN is checked.
    /// </summary>
    private Boolean AreCanOptionsCorrect(Boolean checkForCanHub, List<UInt32> requiredTxIdentifiers)
    {
      Boolean result = true;
      if (checkForCanHub && CanHub.SerialNumber.HasValue)
      {
        if (CanHub.Ports != null)
        {
          // First throws if the hub has no port of a given type. The In and Out ports must be in
          // hub mode, and the LogToy port must equal mode value 1.
          if (CanHub.Ports.First(p => p.PortType == CanPortType.In).Mode != CanBusSettings_t.CanHubPortSettings_t.CanHubPortMode.CanBus_hub ||
             CanHub.Ports.First(p => p.PortType == CanPortType.Out).Mode != CanBusSettings_t.CanHubPortSettings_t.CanHubPortMode.CanBus_hub ||
             (CanHub.Ports.First(p => p.PortType == CanPortType.LogToy).Mode != (CanBusSettings_t.CanHubPortSettings_t.CanHubPortMode)1))

            result = false;
          // The CAN out port must be in can2_out mode, with the enum's underlying value 500 and
          // termination on.
          CanHubPort canHubPortOut = CanHub.Ports.First(p => p.PortType == CanPortType.CanOut); 
          if (canHubPortOut.Mode != CanBusSettings_t.CanHubPortSettings_t.CanHubPortMode.can2_out ||
              (int)canHubPortOut.BaudRate != 500 || !canHubPortOut.IsTerminationEnabled)
          {
            result = false;
          }
        }
        else
        {
          // With no port list, only the CanOut baud value and the VBox termination flag are
          // checked.
          if ((int)CanHub.CanOut.BaudRate != 500 ||
               !CanHub.ActiveTermination.HasFlag(CanTermination.VBox))
          {
            result = false;
          }
        }
      }
      else
      {
        // Bit 0x02 of the termination value must be set, with a normal bus configuration at value
        // 500.
        if (VBoxCan.CanBusConfiguration != CanBusConfiguration.Normal ||
           (int)VBoxCan.BaudRate != 500 || (((int)VBoxCan.ActiveTermination & 0x02) != 0x02))
        {
          result = false;
        }
      }

      if (result)
      {
        // Counts outputs whose default identifier is required, whose identifier is unchanged and
        // that are in use, then compares the count with the list length. Example: 3 required, 2
        // matching in use gives 2 ≠ 3, so false. Duplicate identifiers on either side change the
        // count.
        result =
          VBoxCan.Output.Where(o =>
          requiredTxIdentifiers.Contains(o.DefaultIdentifier) &&
          o.Identifier == o.DefaultIdentifier &&
          o.IsInUse).Count() == requiredTxIdentifiers.Count;
      }

      return result;
    }

    /// <summary>
    /// Pass-through is correct when every listed frame exists and every pass-through channel with
    /// that identifier and frame type carries each required (record, channel) pair. An empty list,
    /// or an entry with no channels, leaves the result false.
    /// </summary>
    private Boolean IsImuAndCanPassThroughCorrect(bool isImuRequired, Boolean serialImuOnly, List<(UInt32 Protocol, bool IsExtended, List<(RecordId Id, byte Channel)> Channels)> list)
    {
      Boolean result = false;
      if (this is IVBoxApi vboxApi && this is ICanPassThrough)
      {
        // When the IMU is required but ImuOk fails, no lookup is made, so the method returns
        // false.
        IVBoxApiModule imuModule = !isImuRequired || ImuOk(serialImuOnly) ? vboxApi.Modules.FirstOrDefault(m => m.VbbId == ImuId) : null;
        if (imuModule != null)
        {
          foreach ((UInt32 Protocol, Boolean IsExtended, List<(RecordId Id, Byte Channel)> Channels) item in list)
          {
            result = false;

            // A frame with no matching pass-through channel leaves result false and ends the
            // check.
            List<CanPassThroughChannel> fc = CanPassThrough.Channels.Where(c => c.Identifier == item.Protocol && c.IsExtended == item.IsExtended).ToList();
            if (fc.Count > 0)
            {
              foreach ((RecordId Id, Byte Channel) channel in item.Channels)
              {
                result = false;
                foreach (CanPassThroughChannel c in fc)
                {
                  // Because && binds tighter than ||, a Channel0 match counts only when the entry
                  // is in use, while a Channel1 match counts on its own.
                  result = (c.IsInUse && HasReceivedModuleAndChannelFlags(c.Channel0.Channel, channel)) || HasReceivedModuleAndChannelFlags(c.Channel1.Channel, channel);
                  if (!result)
                    break;
                }
                if (!result)
                  break;
              }
            }
            if (!result)
              break;
          }
        }
        else if (!isImuRequired)
          result = true;
      }
      return result;
    }
  }
}
