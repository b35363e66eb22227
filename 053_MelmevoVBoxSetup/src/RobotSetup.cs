/*
 * Works out which robot test mode a unit is set up for, and writes the settings each mode needs.
 * The Available* methods choose which modes, sub-modes and vehicle types to offer from feature
 * flags. The CheckFor* methods read the unit's GPS, logging, Kalman filter, robot blend, CAN, CAN
 * hub, IMU and ADAS settings and return a (mode, sub-mode, vehicle type) triple. The Set* methods
 * write the matching values, and each setter uses the same CAN identifier lists and IMU channel
 * tables as its checker. OldSettings holds a snapshot for HasChanged, and the confirm, description
 * and summary helpers turn the robot state into user-facing text.
 */
using static Melmevo.VBox.Setup.Eeprom.CanBusSettings_t.CanHubPortSettings_t;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Melmevo.Core;
using Melmevo.Utilities;
using Melmevo.Core.Windows;
using Melmevo.DataSource;
using static Melmevo.FileRoutines.MelmevoDataFile.VbbFile;
using static Melmevo.VBox.Setup.DataTypes.ByteSwapped;
using Melmevo.VBox.Setup.Eeprom;
using Melmevo.VBox.Setup.Helpers;
using Melmevo.VBox.Setup.Properties;
using Melmevo.Geodetics;
using System.Windows;

namespace Melmevo.VBox.Setup
{
    /// <summary>
    /// This class contains the methods required by the modules that contain all the Robot settings.
    /// </summary>
    public class RobotSetup
    {
        #region OldSettings class

        /// <summary>
        /// Snapshot of the robot choice, used as the baseline that HasChanged compares the live
        /// robot against. The setters are private, so only the constructor and Update change it.
        /// </summary>
        public class OldSettings
        {
            #region Constructors

            public OldSettings(RobotMode mode, RobotSubMode subMode, RobotVehicleType vehicleType, AdasPoint adbPedestrianCollisionPoint)
            {
                Mode = mode;
                SubMode = subMode;
                VehicleType = vehicleType;
                AdbPedestrianCollisionPoint = adbPedestrianCollisionPoint;
            }

            #endregion

            #region Properties

            public RobotMode Mode { get; private set; }

            public RobotSubMode SubMode { get; private set; }

            public RobotVehicleType VehicleType { get; private set; }

            /// <summary>
            /// Defaults to PointNotSet, but the constructor always overwrites it with the value
            /// passed in.
            /// </summary>
            public AdasPoint AdbPedestrianCollisionPoint { get; private set; } = AdasPoint.PointNotSet;

            #endregion

            #region Public methods

            /// <summary>
            /// Copies the live robot values into the snapshot and resets settingsToCheck to All, so
            /// every setting is checked again against the new baseline.
            /// </summary>
            public void Update(IRobotSetup robot, ref RobotSettingToCheck settingsToCheck)
            {
                Mode = robot.Mode;
                SubMode = robot.SubMode;
                VehicleType = robot.VehicleType;
                AdbPedestrianCollisionPoint = robot.AbdPedestrianCollisionPoint;
                settingsToCheck = RobotSettingToCheck.All;
            }

            #endregion
        }

        #endregion

        #region Public methods

        #region Available modes, sub-modes and vehicle types

        /// <summary>
        /// NotSet and Abd are always offered. Humanetics and Elririx need both flags, so (true,
        /// false) yields only NotSet and Abd.
        /// </summary>
        public static IEnumerable<RobotMode> AvailableModes(bool isRtcmv3Supported, bool isSerialImuConnected)
        {
            var modes = new List<RobotMode> { RobotMode.NotSet, RobotMode.Abd };

            if (isRtcmv3Supported && isSerialImuConnected)
            {
                modes.Add(RobotMode.Humanetics);
                modes.Add(RobotMode.Elririx);
            }

            return modes;
        }

        /// <summary>
        /// Results come in enum value order. For Abd, NotSet and AbdOpenLoop are always offered and
        /// AbdPathFollow needs both flags. Because &amp;&amp; binds tighter than ||, AbdPedestrian
        /// needs both flags or no detected CAN hub: with isRtcmv3Supported false and no hub, the
        /// list is NotSet, AbdOpenLoop and AbdPedestrian. Humanetics offers NotSet and its two
        /// sub-modes whatever the flags.
        /// </summary>
        public static IEnumerable<RobotSubMode> AvailableSubModes(IRobotSetup robot, bool isRtcmv3Supported, bool isSerialImuConnected, bool isCanHubDetected)
        {
            switch (robot.Mode)
            {
                case RobotMode.Abd:
                    return Enum.GetValues(typeof(RobotSubMode)).Cast<RobotSubMode>().Where(i => i == RobotSubMode.NotSet || i == RobotSubMode.AbdPathFollow && isRtcmv3Supported && isSerialImuConnected || i == RobotSubMode.AbdOpenLoop || i == RobotSubMode.AbdPedestrian && (isRtcmv3Supported && isSerialImuConnected || !isCanHubDetected));

                case RobotMode.Humanetics:
                    return Enum.GetValues(typeof(RobotSubMode)).Cast<RobotSubMode>().Where(i =>
                    {
                        switch (i)
                        {
                            case RobotSubMode.NotSet:
                            case RobotSubMode.HumaneticsUfo:
                            case RobotSubMode.HumaneticsVehicle:
                                return true;

                            default:
                                return false;
                        }
                    });
            }

            // Any other mode, including NotSet and Elririx, gets null rather than an empty
            // sequence, so callers must handle null.
            return null;
        }

        /// <summary>
        /// Only Abd with AbdPedestrian has vehicle types; every other combination gets null. NotSet
        /// is always listed, Subject needs both flags, and Target appears only when no CAN hub is
        /// detected. So with both flags and a hub, only NotSet and Subject remain.
        /// </summary>
        public static IEnumerable<RobotVehicleType> AvailableVehicleTypes(IRobotSetup robot, bool isRtcmv3Supported, bool isSerialImuConnected, bool isCanHubDetected)
        {
            if (robot.Mode == RobotMode.Abd && robot.SubMode == RobotSubMode.AbdPedestrian)
            {
                return Enum.GetValues(typeof(RobotVehicleType)).Cast<RobotVehicleType>().Where(i => i == RobotVehicleType.NotSet || i == RobotVehicleType.Subject && isRtcmv3Supported && isSerialImuConnected || i == RobotVehicleType.Target && !isCanHubDetected);
            }

            return null;
        }

        #endregion

        #region Disable mode methods

        public static bool CanDisableRobotMode(IRobotSetup robot)
        {
            // Only modes that keep IMU integration or blend off, or Elririx, can be switched off
            // directly.
            return robot.Mode == RobotMode.Abd && robot.SubMode == RobotSubMode.AbdPedestrian && robot.VehicleType == RobotVehicleType.Target ||
                    robot.Mode == RobotMode.Humanetics && robot.SubMode == RobotSubMode.HumaneticsUfo ||
                    robot.Mode == RobotMode.Elririx;
        }

        /// <summary>
        /// Loading applies only to the Target side of an ABD pedestrian setup, while saving and
        /// sending below apply only to the Subject side.
        /// </summary>
        public static bool CanLoadSetupForAbdPedestrianTarget(IRobotSetup robot)
        {
            return robot.Mode == RobotMode.Abd && robot.SubMode == RobotSubMode.AbdPedestrian && robot.VehicleType == RobotVehicleType.Target;
        }

        public static bool CanSaveSetupForAbdPedestrianTarget(IRobotSetup robot)
        {
            return robot.Mode == RobotMode.Abd && robot.SubMode == RobotSubMode.AbdPedestrian && robot.VehicleType == RobotVehicleType.Subject;
        }

        public static bool CanSendSetupToAbdPedestrianTarget(IRobotSetup robot)
        {
            return robot.Mode == RobotMode.Abd && robot.SubMode == RobotSubMode.AbdPedestrian && robot.VehicleType == RobotVehicleType.Subject;
        }

        public static void ExecuteDisableRobotMode(IRobotSetup robot)
        {
            // Only Mode is cleared; SubMode and VehicleType keep their values and no unit setting
            // is touched. DisableRobotModeSettings clears the stored configuration separately.
            robot.Mode = RobotMode.NotSet;
        }

        #endregion

        #region Check whether ABD, Humanetics or Elririx mode possibly required

        /// <summary>
        /// Stored mode values map as follows: 1 is Elririx, 2 or 3 is Humanetics, and 4 to 7 are
        /// ABD. Zero, any other value, or a unit without robot blend gives no robot mode.
        /// </summary>
        public static (RobotMode mode, RobotSubMode subMode, RobotVehicleType vehicleType) CheckInitialSettings(MelmevoModule vbox, DataTypes.ByteSwapped.Single mode, bool isNoisyImu)
        {
            // The IMU is initialized first, when the unit has one and it is not yet initialized,
            // so the checks below read an initialized IMU.
            var imu = vbox as IImu;

            if (imu != null && !imu.IsInitialized)
            {
                imu.Initialize();
            }

            // Starts as all NotSet. That is the result for a unit without IRobotBlend, a stored
            // mode of zero, or any value outside 1 to 7.
            var answer = (mode: RobotMode.NotSet, subMode: RobotSubMode.NotSet, vehicleType: RobotVehicleType.NotSet);

            if (vbox is IRobotBlend && mode !=  0)
            {
                if (mode == 2 || mode == 3)
                {
                    // Null for the requested IMU integration makes the checker use the Kalman
                    // filter's current setting. True marks an initial check, which lets a noisy
                    // IMU be reported as Humanetics UFO at once.
                    answer = CheckForHumanetics(vbox, isNoisyImu, null, true);
                }
                else if (mode == 1)
                {
                    // Elririx is decided from the stored value alone here; CheckForElririx is not
                    // consulted on the initial check.
                    answer = (mode: RobotMode.Elririx, subMode: RobotSubMode.NotSet, vehicleType: RobotVehicleType.NotSet);
                }
                else if (mode == 4 || mode == 5 || mode == 6 || mode == 7)
                {
                    // The stored value is passed on because CheckForAbd picks the sub-mode from
                    // it. With the initial flag set, a 7 returns AbdPedestrian Target before most
                    // settings are read.
                    answer = CheckForAbd(mode, vbox, null, true);
                }
            }

            return answer;
        }

        /// <summary>
        /// Tests whether the unit's settings match the ABD sub-mode chosen by the stored value: 4,
        /// 5, or 6 and 7. Returns all NotSet when a required interface is missing or any setting
        /// differs. imuIntegrationEnabledRequestedValue lets a caller test a pending IMU
        /// integration choice before it is applied; null means use the filter's current IsImuInUse.
        /// </summary>
        public static (RobotMode mode, RobotSubMode subMode, RobotVehicleType vehicleType) CheckForAbd(
            DataTypes.ByteSwapped.Single mode,
            MelmevoModule vbox,
            bool? imuIntegrationEnabledRequestedValue,
            bool isInitialCheck)
        {
            var answer = (mode: RobotMode.NotSet, subMode: RobotSubMode.NotSet, vehicleType: RobotVehicleType.NotSet);

            var api = vbox as IVBoxApi;
            if (api == null)
            {
                return answer;
            }

            var robotBlend = vbox as IRobotBlend;
            if (robotBlend == null)
            {
                return answer;
            }

            var imu = vbox as IImu;
            if (imu == null)
            {
                return answer;
            }

            // Only the API, robot blend and IMU interfaces have been checked at this point. So an
            // initial check of a stored 7 succeeds even on a unit without logging, GPS engine,
            // Kalman filter, CAN or ADAS interfaces.
            if (isInitialCheck && mode == 7)
            {
                return (mode: RobotMode.Abd, subMode: RobotSubMode.AbdPedestrian, vehicleType: RobotVehicleType.Target);
            }

            var log = vbox as ILogging;
            if (log == null)
            {
                return answer;
            }

            var gpsEngine = vbox as IGpsEngine;
            if (gpsEngine == null)
            {
                return answer;
            }

            var kf = vbox as IKalmanFilter;
            if (kf == null)
            {
                return answer;
            }

            var canHub = vbox as ICanHub;
            if (canHub == null)
            {
                return answer;
            }

            var canOutput = vbox as IVBoxCanOutput;
            if (canOutput == null)
            {
                return answer;
            }

            var canPorts = vbox as ICanPorts;
            if (canPorts == null)
            {
                return answer;
            }

            var adas = vbox as IAdasV2;
            if (adas == null)
            {
                return answer;
            }

            var robot = vbox as IRobotSetup;
            if (robot == null)
            {
                return answer;
            }

            if (!imuIntegrationEnabledRequestedValue.HasValue)
            {
                // Filled from the filter only when the caller passed null, so every later .Value
                // read has a value.
                imuIntegrationEnabledRequestedValue = kf.KalmanFilter.IsImuInUse;
            }

            if (mode == 4)
            {
                // Path follow needs: high optimisation (or an ADAS unit), 100 Hz logging, internal
                // DGPS, IMU integration, roof mount, robot blend, low dynamics mode, the eight
                // listed CAN identifiers with the hub check on, and the four-identifier IMU CAN
                // table with serialImuOnly set. Any single mismatch leaves the answer NotSet.
                if (RobotOptimisation(IsAdasUnit(vbox), gpsEngine.Gps.Optimisation) != GpsOptimisation.High ||
                    log.LogOptions.LogRate != LogRate.OneHundredHz || gpsEngine.Gps.Dgps.Mode != DgpsMode.Internal ||
                    !imuIntegrationEnabledRequestedValue.Value ||
                    !kf.KalmanFilter.RoofMountOptions.IsInUse ||
                    !robotBlend.RobotBlend ||
                    !robot.IsAdasLowDynamicsMode ||
                    !AreCanOptionsCorrect(
                        true,
                        canHub.CanHub,
                        canOutput.VBoxCan,
                        canPorts.CanPorts.First(cp => cp.PortType == CanPortType.Can).BaudRate,
                        new List<uint> { 0x306, 0x307, 0x308, 0x309, 0x314, 0x323, 0x324, 0x32B }) ||
                    !IsImuCanCorrect(
                        vbox,
                        true,
                        true,
                        new List<(uint identifier, bool isExtended, List<(RecordId imuId, byte outputChannel)> channels)>
                        {
                            (0x600, false, new List<(RecordId imuId, byte outputChannel)> { (imu.ImuId, 0), (imu.ImuId, 1) }),
                            (0x601, false, new List<(RecordId imuId, byte outputChannel)> { (imu.ImuId, 2), (RecordId.Vbox, 6) }),
                            (0x602, false, new List<(RecordId imuId, byte outputChannel)> { (imu.ImuId, 4), (imu.ImuId, 5) }),
                            (0x603, false, new List<(RecordId imuId, byte outputChannel)> { (imu.ImuId, 6) })
                        }))
                {
                   return answer;
                }

                 answer.mode = RobotMode.Abd;
                 answer.subMode = RobotSubMode.AbdPathFollow;
            }
            else if (mode == 5)
            {
                // Open loop drops the DGPS, IMU integration, roof mount, robot blend and low
                // dynamics tests and the 0x323 identifier. It passes false as isImuRequired, so
                // IsImuCanCorrect returns true without reading IMU CAN. Instead, every channel of
                // the IMU module must be sent over CAN.
                if (RobotOptimisation(IsAdasUnit(vbox), gpsEngine.Gps.Optimisation) != GpsOptimisation.High ||
                    log.LogOptions.LogRate != LogRate.OneHundredHz ||
                    !AreAllImuChannelsBeingSentOverCan() ||
                    !AreCanOptionsCorrect(
                        true,
                        canHub.CanHub,
                        canOutput.VBoxCan,
                        canPorts.CanPorts.First(cp => cp.PortType == CanPortType.Can).BaudRate,
                        new List<uint> { 0x306, 0x307, 0x308, 0x309, 0x314, 0x324, 0x32B }) ||
                    !IsImuCanCorrect(
                        vbox,
                        false,
                        false,
                        new List<(uint identifier, bool isExtended, List<(RecordId imuId, byte outputChannel)> channels)>
                        {
                            (0x600, false, new List<(RecordId imuId, byte outputChannel)> { (imu.ImuId, 0), (imu.ImuId, 1) }),
                            (0x601, false, new List<(RecordId imuId, byte outputChannel)> { (imu.ImuId, 2), (RecordId.Vbox, 6) }),
                            (0x602, false, new List<(RecordId imuId, byte outputChannel)> { (imu.ImuId, 4), (imu.ImuId, 5) }),
                            (0x603, false, new List<(RecordId imuId, byte outputChannel)> { (imu.ImuId, 6) })
                        }))
                {
                    return answer;
                }

                answer.mode = RobotMode.Abd;
                answer.subMode = RobotSubMode.AbdOpenLoop;
            }
            else if (mode == 6 || mode == 7)
            {
                // Both pedestrian values need high optimisation and 100 Hz logging before either
                // vehicle type is considered.
                if (RobotOptimisation(IsAdasUnit(vbox), gpsEngine.Gps.Optimisation) != GpsOptimisation.High ||
                    log.LogOptions.LogRate != LogRate.OneHundredHz)
                {
                    return answer;
                }

                // Subject uses the path follow requirements plus ADAS Subject mode. Because of the
                // final mode == 6 term, a stored 7 is never reported as Subject here.
                if (imuIntegrationEnabledRequestedValue.Value && gpsEngine.Gps.Dgps.Mode == DgpsMode.Internal &&
                    imuIntegrationEnabledRequestedValue.Value &&
                    kf.KalmanFilter.RoofMountOptions.IsInUse &&
                    robotBlend.RobotBlend &&
                    robot.IsAdasLowDynamicsMode &&
                    AreCanOptionsCorrect(
                        true,
                        canHub.CanHub,
                        canOutput.VBoxCan,
                        canPorts.CanPorts.First(cp => cp.PortType == CanPortType.Can).BaudRate,
                        new List<uint> { 0x306, 0x307, 0x308, 0x309, 0x314, 0x323, 0x324, 0x32B }) &&
                    IsImuCanCorrect(
                        vbox,
                        true,
                        true,
                        new List<(uint identifier, bool isExtended, List<(RecordId imuId, byte outputChannel)> channels)>
                        {
                            (0x600, false, new List<(RecordId imuId, byte outputChannel)> { (imu.ImuId, 0), (imu.ImuId, 1) }),
                            (0x601, false, new List<(RecordId imuId, byte outputChannel)> { (imu.ImuId, 2), (RecordId.Vbox, 6) }),
                            (0x602, false, new List<(RecordId imuId, byte outputChannel)> { (imu.ImuId, 4), (imu.ImuId, 5) }),
                            (0x603, false, new List<(RecordId imuId, byte outputChannel)> { (imu.ImuId, 6) })
                        }) &&
                    adas.Adas.CurrentAdasModeNewFormat == AdasMode.Subject && mode == 6)
                {
                    answer.mode = RobotMode.Abd;
                    answer.subMode = RobotSubMode.AbdPedestrian;
                    answer.vehicleType = RobotVehicleType.Subject;
                }
                else if (imuIntegrationEnabledRequestedValue.Value)
                {
                    // Reached when the Subject test failed while IMU integration is on. Target
                    // requires integration off, so the result is NotSet.
                    answer.mode = RobotMode.NotSet;
                    answer.subMode = RobotSubMode.NotSet;
                    answer.vehicleType = RobotVehicleType.NotSet;
                }
                else if ((!(vbox is IDualAntenna) || ((IDualAntenna)vbox).DualAntenna == null || !((IDualAntenna)vbox).DualAntenna.IsEnabled) &&
                    AreCanOptionsCorrect(
                        false,
                        canHub.CanHub,
                        canOutput.VBoxCan,
                        canPorts.CanPorts.First(cp => cp.PortType == CanPortType.Can).BaudRate,
                        new List<uint> { 0x308, 0x309, 0x314, 0x324, 0x32B }) &&
                         adas.Adas.CurrentAdasModeNewFormat == AdasMode.Target &&
                    adas.Adas.TargetModeSettings.TotalNumberOfTargets == 1 && adas.Adas.TargetModeSettings.TargetNumber == 1 &&
                    CheckForAbdPedestrianTarget(api))
                {
                    // Reached only when IMU integration is off and any dual antenna is absent,
                    // null or disabled. It also needs CAN correct without the hub check on five
                    // identifiers, ADAS Target mode as target 1 of 1, and the two position
                    // channels that SetAbd writes.
                    answer.mode = RobotMode.Abd;
                    answer.subMode = RobotSubMode.AbdPedestrian;
                    answer.vehicleType = RobotVehicleType.Target;
                }
            }

            return answer;

            // Returns true when no IMU is selected, the IMU is serial, or the module list is
            // empty. Otherwise every channel of the module whose VbbId equals the IMU id must have
            // IsBeingSentOverCan set; First throws if no such module exists.
            bool AreAllImuChannelsBeingSentOverCan()
            {
                if (imu.ImuId == RecordId.NotSet || IsSerialImuConnected(imu.ImuId) || api.Modules?.Count == 0)
                {
                    return true;
                }

                return api.Modules.First(m => m.VbbId == imu.ImuId).Channels.All(c => c.IsBeingSentOverCan);
            }
        }

        /// <summary>
        /// The VelocityVbox module must already have both the RefX_pos and RefY_pos channels on
        /// identifier 1607 that the Target setup writes. First expects that module to exist.
        /// </summary>
        private static bool CheckForAbdPedestrianTarget(IVBoxApi api)
        {
            if (!api.Modules.First(m => m.VbbId == RecordId.VelocityVbox).Channels.Any(c => IsCanChannel(c, "RefX_pos")) ||
                !api.Modules.First(m => m.VbbId == RecordId.VelocityVbox).Channels.Any(c => IsCanChannel(c, "RefY_pos")))
            {
                return false;
            }

            return true;
        }

        #endregion

        #region Check whether Humanetics mode possibly required
        //This works out if the VBox is Humanetics from the settings saved in the VBox

        public static (RobotMode mode, RobotSubMode subMode, RobotVehicleType vehicleType) CheckForHumanetics(MelmevoModule vbox, bool isNoisyImu, bool? imuIntergationEnabledRequestedValue, bool isInitialCheck)
        {
            // On the initial check, a noisy IMU alone is enough to report Humanetics UFO, before
            // any interface or setting is looked at.
            if (isNoisyImu && isInitialCheck)
            {
                return (mode: RobotMode.Humanetics, subMode: RobotSubMode.HumaneticsUfo, vehicleType: RobotVehicleType.NotSet);
            }

            var answer = (mode: RobotMode.NotSet, subMode: RobotSubMode.NotSet, vehicleType: RobotVehicleType.NotSet);

            var log = vbox as ILogging;
            if (log == null)
            {
                return answer;
            }

            var gpsEngine = vbox as IGpsEngine;
            if (gpsEngine == null)
            {
                return answer;
            }

            var kf = vbox as IKalmanFilter;
            if (kf == null)
            {
                return answer;
            }

            var canHub = vbox as ICanHub;
            if (canHub == null)
            {
                return answer;
            }

            var canOutput = vbox as IVBoxCanOutput;
            if (canOutput == null)
            {
                return answer;
            }

            var canPorts = vbox as ICanPorts;
            if (canPorts == null)
            {
                return answer;
            }

            var robotBlend = vbox as IRobotBlend;
            if (robotBlend == null)
            {
                return answer;
            }

            var robot = vbox as IRobotSetup;
            if (robot == null)
            {
                return answer;
            }

            if (!imuIntergationEnabledRequestedValue.HasValue)
            {
                // Null means use the Kalman filter's current IMU setting.
                imuIntergationEnabledRequestedValue = kf.KalmanFilter.IsImuInUse;
            }

            // Both Humanetics sub-modes share what SetHumanetics writes: high optimisation, 100 Hz
            // logging, internal DGPS at 9600 baud, IMU integration, low dynamics mode, and
            // hub-checked CAN on three identifiers. Unlike ABD, no IMU CAN table is checked.
            if (RobotOptimisation(IsAdasUnit(vbox), gpsEngine.Gps.Optimisation) == GpsOptimisation.High &&
                log.LogOptions.LogRate == LogRate.OneHundredHz &&
                gpsEngine.Gps.Dgps.Mode == DgpsMode.Internal &&
                gpsEngine.Gps.Dgps.BaudRate == DgpsBaudRate.NineThousandSixHundred &&
                imuIntergationEnabledRequestedValue.Value &&
                robot.IsAdasLowDynamicsMode &&
                AreCanOptionsCorrect(
                    true,
                    canHub.CanHub,
                    canOutput.VBoxCan,
                    canPorts.CanPorts.First(cp => cp.PortType == CanPortType.Can).BaudRate,
                    new List<uint> { 0x308, 0x309, 0x314 }))
            {
                // The noise flag picks the sub-mode. A noisy IMU needs roof mount and robot blend
                // both off to be UFO; a quiet one needs both on to be Vehicle. A mixed pair, such
                // as roof mount on with blend off, gives NotSet.
                if (isNoisyImu)
                {
                    if (!kf.KalmanFilter.RoofMountOptions.IsInUse && !robotBlend.RobotBlend)
                    {
                        answer.mode = RobotMode.Humanetics;
                        answer.subMode = RobotSubMode.HumaneticsUfo;
                        answer.vehicleType = RobotVehicleType.NotSet;
                    }
                }
                else
                {
                    if (kf.KalmanFilter.RoofMountOptions.IsInUse && robotBlend.RobotBlend)
                    {
                        answer.mode = RobotMode.Humanetics;
                        answer.subMode = RobotSubMode.HumaneticsVehicle;
                        answer.vehicleType = RobotVehicleType.NotSet;
                    }
                }
            }

            return answer;
        }

        #endregion

        #region Check whether Elririx mode possibly required
        //This works out if the VBox is Elririx from the settings saved in the VBox

        public static (RobotMode mode, RobotSubMode subMode, RobotVehicleType vehicleType) CheckForElririx(MelmevoModule vbox, bool? imuIntegrationEnabledRequestedValue)
        {
            var answer = (mode: RobotMode.NotSet, subMode: RobotSubMode.NotSet, vehicleType: RobotVehicleType.NotSet);

            var log = vbox as ILogging;
            if (log == null)
            {
                return answer;
            }

            var gpsEngine = vbox as IGpsEngine;
            if (gpsEngine == null)
            {
                return answer;
            }

            var kf = vbox as IKalmanFilter;
            if (kf == null)
            {
                return answer;
            }

            var canHub = vbox as ICanHub;
            if (canHub == null)
            {
                return answer;
            }

            var canOutput = vbox as IVBoxCanOutput;
            if (canOutput == null)
            {
                return answer;
            }

            var canPorts = vbox as ICanPorts;
            if (canPorts == null)
            {
                return answer;
            }

            // IImu is needed because the pass-through table below refers to imu.ImuId.
            var imu = vbox as IImu;
            if (imu == null)
            {
                return answer;
            }

            var robotBlend = vbox as IRobotBlend;
            if (robotBlend == null)
            {
                return answer;
            }

            var robot = vbox as IRobotSetup;
            if (robot == null)
            {
                return answer;
            }

            if (!imuIntegrationEnabledRequestedValue.HasValue)
            {
                // Null means use the Kalman filter's current IMU setting.
                imuIntegrationEnabledRequestedValue = kf.KalmanFilter.IsImuInUse;
            }

            // Matches what SetElririx writes: high optimisation, 100 Hz logging, internal DGPS,
            // IMU integration, robot blend and low dynamics mode, with roof mount not tested. The
            // identifier list 0x314, 0x329, 0x32A differs from both the ABD and Humanetics lists.
            if (RobotOptimisation(IsAdasUnit(vbox), gpsEngine.Gps.Optimisation) == GpsOptimisation.High &&
                log.LogOptions.LogRate == LogRate.OneHundredHz &&
                gpsEngine.Gps.Dgps.Mode == DgpsMode.Internal &&
                imuIntegrationEnabledRequestedValue.Value &&
                robotBlend.RobotBlend &&
                robot.IsAdasLowDynamicsMode &&
                AreCanOptionsCorrect(
                    true,
                    canHub.CanHub,
                    canOutput.VBoxCan,
                    canPorts.CanPorts.First(cp => cp.PortType == CanPortType.Can).BaudRate,
                    new List<uint> { 0x314, 0x329, 0x32A }))
            {
                // Elririx sends only IMU output channel 1 on identifier 0x600, through
                // pass-through, and no IMU CAN is used.
                if (IsImuAndCanPassThroughCorrect(
                    vbox,
                    true,
                    true,
                    new List<(uint identifier, bool isExtended, List<(RecordId imuId, byte outputChannel)> channels)>
                    {
                        (0x600, false, new List<(RecordId imuId, byte outputChannel)> { (imu.ImuId, 1) }),
                    }))
                {
                    // Elririx carries no sub-mode or vehicle type, and RobotModeDescription
                    // likewise leaves out the sub-mode for it.
                    answer.mode = RobotMode.Elririx;
                    answer.subMode = RobotSubMode.NotSet;
                    answer.vehicleType = RobotVehicleType.NotSet;
                }
            }

            return answer;
        }

        #endregion

        #region Confirm user wants to change settings

        public static bool ConfirmUserWantsToContinueWithChangesThatAffectRobotMode(BaseModule vbox, IRobotSetup robot, RobotSettingToCheck setting)
        {
            // Asks Yes/No with No as the default, naming the current mode description and the
            // setting about to change. Only a Yes result returns true; any other result returns
            // false.
            var response = vbox.ShowMessageBoxAlwaysOnTop(
                                    String.Format(Properties.RobotResources.RobotModeSettingsChangedWarning, RobotModeDescription(robot), GetLocalisedSetting(setting, robot.VehicleType)) +
                                    Environment.NewLine + Environment.NewLine + Properties.BaseModulesResources.ContinueQuery,
                                    Properties.BaseModulesResources.Warning,
                                    MessageBoxButton.YesNo,
                                    MessageBoxImage.Exclamation,
                                    MessageBoxResult.No);

            return response == MessageBoxResult.Yes;
        }

        #endregion

        #region Disable Robot Mode Settings

        /// <summary>
        /// Clears the robot mode settings
        /// </summary>
        /// <param name="imuIntegrationSettings">The IMU integration settings.</param>
        /// <param name="robotSettings">Robot settings</param>
        public static void DisableRobotModeSettings(ref ImuIntegrationSettings_t imuIntegrationSettings, ref RobotConfig_t robotSettings)
        {
            // Clears only the status bit with value 2 and leaves the other bits as they were.
            imuIntegrationSettings.StatusBits &= ~2;
            // Zero is the stored mode that CheckInitialSettings maps to no robot mode.
            robotSettings.Mode = 0;
            // The pedestrian offset is reset too, so no collision point stays stored once robot
            // mode is off.
            robotSettings.PedestrianOffset = ENUpoint_t.PointNotSet;
        }

        #endregion

        #region Has changed, get localised setting, get description, update summary

        public static bool HasChanged(IRobotSetup robot, OldSettings old)
        {
            // True when mode, sub-mode or vehicle type differ from the snapshot. The collision
            // point counts only for Subject and only by X and Y, so a change in Z alone, or any
            // point change on Target, is not reported.
            return robot.Mode != old.Mode ||
                   robot.SubMode != old.SubMode ||
                   robot.VehicleType != old.VehicleType ||
                   (robot.VehicleType == RobotVehicleType.Subject &&
                    (robot.AbdPedestrianCollisionPoint.X != old.AdbPedestrianCollisionPoint.X || robot.AbdPedestrianCollisionPoint.Y != old.AdbPedestrianCollisionPoint.Y));
        }

        public static string GetLocalisedSetting(RobotSettingToCheck setting, RobotVehicleType vehicleType)
        {
            // For a Target vehicle the IMU integration setting is worded as IMU integration
            // disabled, in line with the Target setup turning integration off. Every other case
            // uses the setting's own localised string.
            return setting == RobotSettingToCheck.ImuIntegration && vehicleType == RobotVehicleType.Target ?
                       RobotResources.ImuIntegrationDisabled :
                       setting.LocalisedString();
        }

        public static string RobotModeDescription(IRobotSetup robot)
        {
            // Joins localised parts with single spaces: the mode, then the sub-mode unless the
            // mode is NotSet or Elririx, then the vehicle type unless it is NotSet. Abd,
            // AbdPedestrian, Subject gives three parts; Elririx with no vehicle type gives the
            // mode alone.
            return robot.Mode.LocalisedString() +
                   (robot.Mode == RobotMode.NotSet || robot.Mode == RobotMode.Elririx ? "" : " " + robot.SubMode.LocalisedString()) +
                   (robot.VehicleType == RobotVehicleType.NotSet ? "" : " " + robot.VehicleType.LocalisedString());
        }

        /// <summary>
        /// Sets the summary to empty when no mode is set, otherwise to the mode description. An
        /// extra-information line is added for Elririx, Humanetics UFO and pedestrian Target, the
        /// same cases CanDisableRobotMode accepts.
        /// </summary>
        public static void UpdateSummary(IRobotSetup robot, Summary summary)
        {
            string GetSummary()
            {
                var sb = new StringBuilder(robot.Mode == RobotMode.NotSet ? "" : RobotModeDescription(robot));

                if (robot.Mode == RobotMode.Elririx ||
                    robot.SubMode == RobotSubMode.HumaneticsUfo ||
                    (robot.SubMode == RobotSubMode.AbdPedestrian && robot.VehicleType == RobotVehicleType.Target))
                {
                    sb.AppendLine();
                    sb.Append(RobotResources.ExtraInformation);
                }

                return sb.ToString();
            }

            summary.Content = GetSummary();
        }

        #endregion

        #region Set

        /// <summary>
        /// Writes the settings for one ABD sub-mode. Every false return happens before any setting
        /// is written: a NotSet sub-mode, a missing interface, or a failed sub-mode precondition.
        /// userHasCancelledChanges only controls the CAN hub warning inside SetCanOptions.
        /// </summary>
        public static bool SetAbd(
            SpeedSensorModule vbox,
            RobotSubMode requiredSubMode,
            RobotVehicleType requiredVehicleType,
            bool isRtcmv3Supported,
            bool userHasCancelledChanges)
        {
            if (requiredSubMode == RobotSubMode.NotSet ||
                    !(vbox is IImu vboxImu) ||
                    !(vbox is IGpsEngine) ||
                    !(vbox is ILogging log) ||
                    !(vbox is IKalmanFilter kf) ||
                    !(vbox is IRobotBlend robotBlend) ||
                    !(vbox is IVBoxApi api))
            {
                return false;
            }

            switch (requiredSubMode)
            {
                case RobotSubMode.AbdPathFollow:
                    // Path follow needs RTCMv3 support and a serial IMU, the same flags
                    // AvailableSubModes uses to offer it.
                    if (!isRtcmv3Supported || !IsSerialImuConnected(vboxImu.ImuId))
                    {
                        return false;
                    }

                    // ADAS units keep their stored optimisation; RobotOptimisation reads them as
                    // High when the checkers run.
                    if (!IsAdasUnit(vbox))
                    {
                        vbox.Gps.Optimisation = GpsOptimisation.High;
                    }

                    log.LogOptions.LogRate = LogRate.OneHundredHz;
                    vbox.Gps.Dgps.Mode = DgpsMode.Internal;
                    kf.KalmanFilter.IsImuInUse = true;
                    kf.KalmanFilter.RoofMountOptions.IsInUse = true;
                    robotBlend.RobotBlend = true;

                    if (!IsAdasUnit(vbox))
                    {
                        kf.KalmanFilter.RoofMountOptions.IsAdasLowDynamicsMode = true;
                    }

                    // Same eight identifiers and hub check that CheckForAbd tests for path follow.
                    SetCanOptions(vbox, true, new List<uint> { 0x306, 0x307, 0x308, 0x309, 0x314, 0x323, 0x324, 0x32B }, userHasCancelledChanges);

                    // serialImuOnly is true, and the table matches the checker's IMU layout entry
                    // for entry.
                    SetImuCan(
                        vbox,
                        true,
                        new List<(uint identifier, bool isExtended, List<(RecordId imuId, byte outputChannel)> channels)>
                            {
                                (0x600, false, new List<(RecordId imuId, byte outputChannel)> { (vboxImu.ImuId, 0), (vboxImu.ImuId, 1) }),
                                (0x601, false, new List<(RecordId imuId, byte outputChannel)> { (vboxImu.ImuId, 2), (RecordId.Vbox, 6) }),
                                (0x602, false, new List<(RecordId imuId, byte outputChannel)> { (vboxImu.ImuId, 4), (vboxImu.ImuId, 5) }),
                                (0x603, false, new List<(RecordId imuId, byte outputChannel)> { (vboxImu.ImuId, 6) })
                            });
                    break;

                case RobotSubMode.AbdOpenLoop:
                    // Stays null unless the IMU is valid and not serial. The later loop runs under
                    // the same condition, so it only runs after module has been assigned.
                    IVBoxApiModule module = null;

                    if (IsImuValid(vboxImu.ImuId, api.MaximumNumberOfChannelPairsThatCanBeSentToDsp03, api.Modules) && vboxImu.ImuId != RecordId.Gps4 && vboxImu.ImuId != RecordId.Gps4v3)
                    {
                        module = api.Modules.First(m => m.VbbId == vboxImu.ImuId);

                        // Fails when the pairs already sent over CAN across all modules, plus this
                        // IMU's pairs not yet sent, reach the limit. For example, with a limit of
                        // 10, 6 pairs sent and 3 unsent, the total 9 is below 10 and setup
                        // continues.
                        if (api.Modules.Sum(m => m.PairedChannels?.Sum(pc => pc.IsBeingSentOverCan ? 1 : 0) ?? 0) + module.PairedChannels.Sum(pc => pc.IsBeingSentOverCan ? 0 : 1) >= api.MaximumNumberOfChannelPairsThatCanBeSentToDsp03)
                        {
                            return false;
                        }
                    }

                    if (!IsAdasUnit(vbox))
                    {
                        vbox.Gps.Optimisation = GpsOptimisation.High;
                    }

                    log.LogOptions.LogRate = LogRate.OneHundredHz;

                    SetCanOptions(vbox, true, new List<uint> { 0x306, 0x307, 0x308, 0x309, 0x314, 0x324, 0x32B }, userHasCancelledChanges);

                    if (IsImuValid(vboxImu.ImuId, api.MaximumNumberOfChannelPairsThatCanBeSentToDsp03, api.Modules) && vboxImu.ImuId != RecordId.Gps4 && vboxImu.ImuId != RecordId.Gps4v3)
                    {
                        // Every IMU channel is logged and sent over CAN, which is what the open
                        // loop check in CheckForAbd looks for.
                        foreach (VBoxApiChannelBase channel in module.Channels)
                        {
                            channel.IsBeingLogged = true;
                            channel.IsBeingSentOverCan = true;
                        }
                    }

                    // serialImuOnly is false, so a non-serial IMU that passes IsImuValid can also
                    // be routed.
                    SetImuCan(
                        vbox,
                        false,
                        new List<(uint identifier, bool isExtended, List<(RecordId imuId, byte outputChannel)> channels)>
                        {
                                (0x600, false, new List<(RecordId imuId, byte outputChannel)> { (vboxImu.ImuId, 0), (vboxImu.ImuId, 1) }),
                                (0x601, false, new List<(RecordId imuId, byte outputChannel)> { (vboxImu.ImuId, 2), (RecordId.Vbox, 6) }),
                                (0x602, false, new List<(RecordId imuId, byte outputChannel)> { (vboxImu.ImuId, 4), (vboxImu.ImuId, 5) }),
                                (0x603, false, new List<(RecordId imuId, byte outputChannel)> { (vboxImu.ImuId, 6) })
                        });
                    break;

                case RobotSubMode.AbdPedestrian:
                    // Pedestrian setups also need the ADAS interface and the robot setup, which
                    // supplies the collision point.
                    if (!(vbox is IAdasV2 vboxAdas) || !(vbox is IRobotSetup robotSetup))
                    {
                        return false;
                    }

                    switch (requiredVehicleType)
                    {
                        case RobotVehicleType.Subject:
                            // Subject needs RTCMv3 support but, unlike path follow, no serial IMU
                            // test here.
                            if (!isRtcmv3Supported)
                            {
                                return false;
                            }

                            if (!IsAdasUnit(vbox))
                            {
                                vbox.Gps.Optimisation = GpsOptimisation.High;
                            }

                            log.LogOptions.LogRate = LogRate.OneHundredHz;
                            vbox.Gps.Dgps.Mode = DgpsMode.Internal;
                            kf.KalmanFilter.IsImuInUse = true;
                            kf.KalmanFilter.RoofMountOptions.IsInUse = true;
                            robotBlend.RobotBlend = true;

                            if (!IsAdasUnit(vbox))
                            {
                                kf.KalmanFilter.RoofMountOptions.IsAdasLowDynamicsMode = true;
                            }

                            // Passes false rather than userHasCancelledChanges, so the VCI2
                            // warning in SetCanOptions is not suppressed for pedestrian setups.
                            SetCanOptions(vbox, true, new List<uint> { 0x306, 0x307, 0x308, 0x309, 0x314, 0x323, 0x324, 0x32B }, false);
                            SetImuCan(
                                vbox,
                                true,
                                new List<(uint identifier, bool isExtended, List<(RecordId imuId, byte outputChannel)> channels)>
                                    {
                                        (0x600, false, new List<(RecordId imuId, byte outputChannel)> { (vboxImu.ImuId, 0), (vboxImu.ImuId, 1) }),
                                        (0x601, false, new List<(RecordId imuId, byte outputChannel)> { (vboxImu.ImuId, 2), (RecordId.Vbox, 6) }),
                                        (0x602, false, new List<(RecordId imuId, byte outputChannel)> { (vboxImu.ImuId, 4), (vboxImu.ImuId, 5) }),
                                        (0x603, false, new List<(RecordId imuId, byte outputChannel)> { (vboxImu.ImuId, 6) })
                                    });

                            // ADAS Subject mode is set with the subject vehicle points and line
                            // references cleared. A single target is added whose only vehicle
                            // point is the robot's collision point, copied as X, Y and Z.
                            vboxAdas.Adas.CurrentAdasModeNewFormat = AdasMode.Subject;
                            vboxAdas.Adas.SubjectVehicle.VehiclePoints.Clear();
                            vboxAdas.Adas.SubjectVehicle.LineReferencePoints.Clear();
                            vboxAdas.Adas.VBoxTargets.Targets.Clear();
                            vboxAdas.Adas.VBoxTargets.Targets.Add(new VBoxTarget());
                            vboxAdas.Adas.VBoxTargets.Targets.Last().VehiclePoints.Add(new AdasPoint(robotSetup.AbdPedestrianCollisionPoint.X, robotSetup.AbdPedestrianCollisionPoint.Y, robotSetup.AbdPedestrianCollisionPoint.Z));
                            break;

                        case RobotVehicleType.Target:
                            if (!IsAdasUnit(vbox))
                            {
                                vbox.Gps.Optimisation = GpsOptimisation.High;
                            }

                            log.LogOptions.LogRate = LogRate.OneHundredHz;

                            if (vbox is IDualAntenna vboxDual && vboxDual.DualAntenna != null)
                            {
                                // Dual antenna off and IMU integration off are both conditions the
                                // Target check in CheckForAbd requires.
                                vboxDual.DualAntenna.IsEnabled = false;
                            }

                            kf.KalmanFilter.IsImuInUse = false;

                            // Target skips the CAN hub check and sends only five identifiers,
                            // matching its checker.
                            SetCanOptions(vbox, false, new List<uint> { 0x308, 0x309, 0x314, 0x324, 0x32B }, false);

                            // Target 1 of 1 is what the Target check expects.
                            vboxAdas.Adas.CurrentAdasModeNewFormat = AdasMode.Target;
                            vboxAdas.Adas.TargetModeSettings.TotalNumberOfTargets = 1;
                            vboxAdas.Adas.TargetModeSettings.TargetNumber = 1;

                            // The position channels are only laid out when modules exist; the
                            // VelocityVbox module must then be present for First.
                            if (api.Modules?.Count > 0)
                            {
                                IVBoxApiModule vboxModule = api.Modules.First(m => m.VbbId == RecordId.VelocityVbox);

                                // Existing RefX_pos or RefY_pos channels on identifier 1607 are
                                // reset before new slots are chosen.
                                vboxModule.Channels.Where(c => c is VBoxApiCan02Channel c2 && c2.Identifier == 1607 && (string.Equals(c2.Name, "RefX_pos") || string.Equals(c2.Name, "RefY_pos"))).ForEach(c => c.Reset(RecordId.VelocityVbox, true, ResetChannelStatusType.None));

                                bool hasNeverBeenSet = false;
                                int startIndex = -1;

                                // Two passes: pass 0 writes RefX_pos and pass 1 writes RefY_pos.
                                // Each pass takes the first channel whose IsConfiguredOk is false
                                // and records its index. If a pass finds none and no earlier pass
                                // did, it falls back to the slot after startIndex; on the first
                                // pass startIndex is -1, so that is slot 0.
                                for (int i = 0; i < 2; i++)
                                {
                                    foreach (VBoxApiChannelBase channel in vboxModule.Channels.Where(c => !c.IsConfiguredOk))
                                    {
                                        SetCan02Channel((VBoxApiCan02Channel)channel, i);
                                        startIndex = vboxModule.Channels.IndexOf(channel);
                                        hasNeverBeenSet = true;
                                        break;
                                    }

                                    if (!hasNeverBeenSet)
                                    {
                                        startIndex = startIndex < vboxModule.Channels.Count ? startIndex + 1 : 0;
                                        SetCan02Channel((VBoxApiCan02Channel)vboxModule.Channels[startIndex], i);
                                    }
                                }

                                // Both positions share standard identifier 1607 with eight data
                                // bytes. X takes bits 0 to 31 and Y bits 32 to 63, unsigned, in
                                // MotorolaLsb order, with scale 0.001 and offset 0, so a raw 12345
                                // reads as 12.345. BeginEdit and EndEdit bracket the changes.
                                void SetCan02Channel(VBoxApiCan02Channel channel, int index)
                                {
                                    channel.BeginEdit();

                                    channel.Name = index == 0 ? "RefX_pos" : "RefY_pos";
                                    channel.Units = "";
                                    channel.Scale = 0.001;
                                    channel.Offset = 0;
                                    channel.ByteOrder = Melmevo.DataSource.ByteOrder.MotorolaLsb;
                                    channel.DataFormat = Melmevo.DataSource.DataFormat.Unsigned;
                                    channel.StartBit = index == 0 ? (byte)0 : (byte)32;
                                    channel.Length = 32;
                                    channel.DataLengthCode = 8;
                                    channel.IsExtended = false;
                                    channel.Identifier = 1607;

                                    channel.EndEdit();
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
        /// Returns false before any write when the sub-mode is NotSet, RTCMv3 is unsupported, an
        /// interface is missing, or 9600 baud is not an available DGPS rate. checkForCanHub is
        /// passed straight to SetCanOptions.
        /// </summary>
        public static bool SetHumanetics(SpeedSensorModule vbox, RobotSubMode requiredSubMode, bool isRtcmv3Supported, bool checkForCanHub, bool userHasCancelledChanges)
        {
            if (requiredSubMode == RobotSubMode.NotSet || !isRtcmv3Supported)
            {
                return false;
            }

            if (!(vbox is IGpsEngine) ||
                !(vbox is ILogging log) ||
                !(vbox is IKalmanFilter kf) ||
                !(vbox is IRobotBlend robotBlend) ||
                !vbox.Gps.Dgps.AvailableBaudRates.Contains(DgpsBaudRate.NineThousandSixHundred))
            {
                return false;
            }

            switch (requiredSubMode)
            {
                case RobotSubMode.HumaneticsUfo:
                case RobotSubMode.HumaneticsVehicle:
                    if (!IsAdasUnit(vbox))
                    {
                        vbox.Gps.Optimisation = GpsOptimisation.High;
                    }

                    log.LogOptions.LogRate = LogRate.OneHundredHz;
                    vbox.Gps.Dgps.Mode = DgpsMode.Internal;
                    vbox.Gps.Dgps.BaudRate = DgpsBaudRate.NineThousandSixHundred;
                    kf.KalmanFilter.IsImuInUse = true;
                    // Roof mount and robot blend follow the sub-mode: both on for Vehicle, both
                    // off for UFO. That is the pairing CheckForHumanetics expects for a quiet or
                    // noisy IMU.
                    kf.KalmanFilter.RoofMountOptions.IsInUse = requiredSubMode == RobotSubMode.HumaneticsVehicle;
                    robotBlend.RobotBlend = requiredSubMode == RobotSubMode.HumaneticsVehicle;

                    if (!IsAdasUnit(vbox))
                    {
                        kf.KalmanFilter.RoofMountOptions.IsAdasLowDynamicsMode = true;
                    }

                    SetCanOptions(vbox, checkForCanHub, new List<uint> { 0x308, 0x309, 0x314 }, userHasCancelledChanges);

                    break;
            }

            return true;
        }

        /// <summary>
        /// Returns false before any write when RTCMv3 is unsupported or an interface is missing.
        /// </summary>
        public static bool SetElririx(SpeedSensorModule vbox, bool isRtcmv3Supported, bool userHasCancelledChanges)
        {
            if (!isRtcmv3Supported ||
                !(vbox is ILogging log) ||
                !(vbox is IGpsEngine) ||
                !(vbox is IKalmanFilter kf) ||
                !(vbox is IRobotBlend robotBlend) ||
                !(vbox is IImu vboxImu))
            {
                return false;
            }

            if (!IsAdasUnit(vbox))
            {
                vbox.Gps.Optimisation = GpsOptimisation.High;
            }

            log.LogOptions.LogRate = LogRate.OneHundredHz;
            vbox.Gps.Dgps.Mode = DgpsMode.Internal;
            // Roof mount is left as it is, and CheckForElririx does not test it.
            kf.KalmanFilter.IsImuInUse = true;
            robotBlend.RobotBlend = true;

            if (!IsAdasUnit(vbox))
            {
                kf.KalmanFilter.RoofMountOptions.IsAdasLowDynamicsMode = true;
            }

            SetCanOptions(vbox, true, new List<uint> { 0x314, 0x329, 0x32A }, userHasCancelledChanges);

            // This mirrors the pass-through check in CheckForElririx.
            SetImuAndCanPassThrough(vbox, true, new List<(uint identifier, bool isExtended, List<(RecordId imuId, byte outputChannel)> channels)> { (0x600, false, new List<(RecordId imuId, byte outputChannel)> { (vboxImu.ImuId, 1) }) });

            return true;
        }

        #endregion
        #endregion

        #region Private methods

        #region Auxiliary methods

        /// <summary>
        /// Checks the CAN transport first, then the transmit identifiers only if the transport
        /// matched. With the hub check on and a hub serial number present, the hub's ports are
        /// tested. Otherwise the unit's own CAN port must run at 500, with CAN bus configuration
        /// and Ch1Can termination where bus swapping is supported.
        /// </summary>
        private static bool AreCanOptionsCorrect(
            bool checkForCanHub,
            CanHub canHub,
            VBoxCan vboxCan,
            DefaultBaudRate canBaudRate,
            List<uint> requiredTxIdentifiers)
        {
            var answer = true;

            if (checkForCanHub && canHub.SerialNumber.HasValue)
            {
                if (canHub.Ports != null)
                {
                    // A hub with a port list needs Can1 and Can2 in CAN mode and Vci1 unused; VCI2
                    // is tested below.
                    if (canHub.Ports.First(p => p.PortType == CanPortType.Can1).Mode != CanHubPortMode.Can ||
                        canHub.Ports.First(p => p.PortType == CanPortType.Can2).Mode != CanHubPortMode.Can ||
                        canHub.Ports.First(p => p.PortType == CanPortType.Vci1).Mode != CanHubPortMode.None)
                    {
                        answer = false;
                    }

                    var vci2Port = canHub.Ports.First(p => p.PortType == CanPortType.Vci2);

                    // VCI2 must carry VBox CAN at 500 with termination on. A hub without a port
                    // list is instead tested on its CanOut rate and Ch2Vci termination flag.
                    if (vci2Port.Mode != CanHubPortMode.VBoxCan || vci2Port.BaudRate != DefaultBaudRate.FiveHundred || !vci2Port.IsTerminationEnabled)
                    {
                        answer = false;
                    }
                }
                else if (canHub.CanOut.BaudRate != DefaultBaudRate.FiveHundred || !canHub.ActiveTermination.HasFlag(CanTermination.Ch2Vci))
                {
                    answer = false;
                }
            }
            else
            {
                if (vboxCan.SupportsCanBusSwapping && vboxCan.CanBusConfiguration != CanBusConfiguration.Can ||
                    canBaudRate != DefaultBaudRate.FiveHundred ||
                    vboxCan.SupportsCanBusSwapping && !vboxCan.ActiveTermination.HasFlag(CanTermination.Ch1Can))
                {
                    answer = false;
                }
            }

            if (answer)
            {
                // Counts output channels whose default identifier is listed, still sits at that
                // default, and is in use; the count must equal the list length. With three listed
                // identifiers and one moved elsewhere, the count is 2 and the check fails.
                answer = vboxCan.Output.Where(o => requiredTxIdentifiers.Contains(o.DefaultIdentifier) && o.Identifier == o.DefaultIdentifier && o.IsInUse).Count() == requiredTxIdentifiers.Count;
            }

            return answer;
        }

        private static bool CanLogAllImuChannels(RecordId imuId, int maximumNumberOfChannelPairsThatCanBeSentToDsp03, IList<IVBoxApiModule> modules)
        {
            // For a set, non-serial IMU: pairs already sent over CAN plus the IMU module's unsent
            // pairs must stay strictly below the limit. With a limit of 8, 5 sent and 3 unsent, 8
            // is not below 8, so this is false.
            return imuId != RecordId.NotSet && imuId != RecordId.Gps4 && imuId != RecordId.Gps4v3 &&
                   NumberOfChannelPairsBeingSentToDsp03(modules) +
                   modules.First(m => m.VbbId == imuId).PairedChannels.Sum(pc => pc.IsBeingSentOverCan ? 0 : 1) <
                   maximumNumberOfChannelPairsThatCanBeSentToDsp03;
        }

        private static bool ImuOk(bool serialImuOnly, RecordId imuId, int maximumNumberOfChannelPairsThatCanBeSentToDsp03, IList<IVBoxApiModule> modules)
        {
            // True for a serial IMU when serialImuOnly is set, or whenever IsImuValid accepts the
            // IMU.
            return (serialImuOnly && IsSerialImuConnected(imuId)) || IsImuValid(imuId, maximumNumberOfChannelPairsThatCanBeSentToDsp03, modules);
        }

        private static bool IsSerialImuConnected(RecordId imuId)
        {
            // A serial IMU is identified by the Gps4 or Gps4v3 record id.
            return imuId == RecordId.Gps4 || imuId == RecordId.Gps4v3;
        }

        private static bool IsImuValid(RecordId imuId, int maximumNumberOfChannelPairsThatCanBeSentToDsp03, IList<IVBoxApiModule> modules)
        {
            // Serial IMUs always count as valid. Any other set id is valid only if all its channel
            // pairs fit under the limit.
            return imuId == RecordId.Gps4 || imuId == RecordId.Gps4v3 || (imuId != RecordId.NotSet && CanLogAllImuChannels(imuId, maximumNumberOfChannelPairsThatCanBeSentToDsp03, modules));
        }

        private static bool IsAdasUnit(MelmevoModule vbox)
        {
            // True only for the listed UnitType and SubType pairs: four subtypes under 0x3C and
            // two under 0x6B.
            switch (vbox.UnitType)
            {
                case 0x3C:
                    return vbox.SubType == 0x33 || vbox.SubType == 0x34 || vbox.SubType == 0x64 || vbox.SubType == 0x65;

                case 0x6B:
                    return vbox.SubType == 0x64 || vbox.SubType == 0x65;

                default:
                    return false;
            }
        }

        /// <summary>
        /// True at once when no IMU is required. Units without IMU CAN support fall back to the
        /// pass-through table test. Otherwise the IMU must pass ImuOk, and there must be at least
        /// one IMU CAN output with every one in use; the table is only read on the pass-through
        /// path.
        /// </summary>
        private static bool IsImuCanCorrect(
            MelmevoModule vbox,
            bool isImuRequired,
            bool serialImuOnly,
            List<(uint identifier, bool isExtended, List<(RecordId imuId, byte outputChannel)> channels)> list)
        {
            var answer = false;

            if (!isImuRequired)
            {
                return true;
            }

            if (!(vbox is IImu imu) || !imu.IsImuCanSupported)
            {
                answer = IsImuAndCanPassThroughCorrect(vbox, isImuRequired, serialImuOnly, list);
            }
            else if (vbox is IVBoxApi api && (!isImuRequired || ImuOk(serialImuOnly, imu.ImuId, api.MaximumNumberOfChannelPairsThatCanBeSentToDsp03, api.Modules)))
            {
                if (imu.ImuCanOutput?.Count > 0)
                {
                    answer = imu.ImuCanOutput.All(i => i.IsInUse);
                }
            }

            return answer;
        }

        /// <summary>
        /// True at once when no IMU is required. Otherwise the IMU must pass ImuOk and have a
        /// module entry. Every listed identifier then needs at least one pass-through entry with
        /// that identifier and extended flag, and each such entry must be in use and carry every
        /// listed (IMU id, output channel) pair. An empty table leaves the answer false.
        /// </summary>
        private static bool IsImuAndCanPassThroughCorrect(
            MelmevoModule vbox, 
            bool isImuRequired, 
            bool serialImuOnly,
            List<(uint identifier, bool isExtended, List<(RecordId imuId, byte outputChannel)> channels)> list)
        {
            if (!isImuRequired)
            {
                return true;
            }

            var answer = false;
            if (vbox is IVBoxApi api && vbox is ICanPassThrough canPassThrough && vbox is IImu imu)
            {
                if ((!isImuRequired || ImuOk(serialImuOnly, imu.ImuId, api.MaximumNumberOfChannelPairsThatCanBeSentToDsp03, api.Modules)) && 
                    api.Modules.FirstOrDefault(m => m.VbbId == imu.ImuId) != null)
                {
                    foreach ((uint identifier, bool isExtended, List<(RecordId imuId, byte outputChannel)> channels) in list)
                    {
                        answer = false;

                        // Entries are matched on both identifier and extended flag; none found
                        // leaves the answer false and stops the scan.
                        var channelsToCheck = canPassThrough.CanPassThrough.Channels.Where(c => c.Identifier == identifier && c.IsExtended == isExtended).ToList();
                        if (channelsToCheck.Count > 0)
                        {
                            foreach ((RecordId imuId, byte outputChannel) in channels)
                            {
                                answer = false;

                                foreach (CanPassThroughChannel channel in channelsToCheck)
                                {
                                    // The pair may sit in either Channel0 or Channel1. The scan
                                    // stops at the first entry that lacks it, so the answer
                                    // survives only if every matching entry has it.
                                    answer = (channel.IsInUse && (CheckChannel(channel.Channel0.Channel, (imuId, outputChannel)) || CheckChannel(channel.Channel1.Channel, (imuId, outputChannel))));
                                    if (!answer)
                                    {
                                        break;
                                    }
                                }

                                if (!answer)
                                {
                                    break;
                                }
                            }
                        }

                        if (!answer)
                        {
                            break;
                        }
                    }
                }
                else if (!isImuRequired)
                {
                    answer = true;
                }
            }

            return answer;
        }

        private static int NumberOfChannelPairsBeingSentToDsp03(IList<IVBoxApiModule> modules)
        {
            // Zero when the list has no elements; a module with null PairedChannels adds nothing.
            return !modules.IsNotNullAndHasElements() ? 0 : modules.Sum(m => m.PairedChannels?.Sum(pc => pc.IsBeingSentOverCan ? 1 : 0) ?? 0);
        }

        private static GpsOptimisation RobotOptimisation(bool isAdasUnit, GpsOptimisation gpsOptimisation)
        {
            // ADAS units always read as High, since the setters never write optimisation on them.
            return isAdasUnit ? GpsOptimisation.High : gpsOptimisation;
        }

        /// <summary>
        /// Does nothing unless the unit has CAN hub, VBox CAN output and CAN port interfaces. With
        /// checkForCanHub and a hub serial number, it configures the hub, enables the identifiers
        /// and returns without touching the unit's own CAN port. Otherwise it configures that port.
        /// </summary>
        private static void SetCanOptions(MelmevoModule vbox, bool checkForCanHub, List<uint> requiredTxIdentifiers, bool userHasCancelledChanges)
        {
            if (vbox is ICanHub canHub && vbox is IVBoxCanOutput vboxCan && vbox is ICanPorts canPorts)
            {
                if (checkForCanHub)
                {
                    if (canHub.CanHub.SerialNumber != null)
                    {
                        if (canHub.CanHub.Ports != null)
                        {
                            canHub.CanHub.Ports.First(p => p.PortType == CanPortType.Can1).Mode = CanHubPortMode.Can;
                            canHub.CanHub.Ports.First(p => p.PortType == CanPortType.Can2).Mode = CanHubPortMode.Can;
                            canHub.CanHub.Ports.First(p => p.PortType == CanPortType.Vci1).Mode = CanHubPortMode.None;
                            var vci2Port = canHub.CanHub.Ports.First(p => p.PortType == CanPortType.Vci2);

                            // The warning appears only when VCI2 is not already carrying VBox CAN
                            // and the user has not cancelled, and it is shown before the mode is
                            // switched.
                            if (!userHasCancelledChanges && vci2Port.Mode != CanHubPortMode.VBoxCan)
                            {
                                vbox.ShowMessageBoxAlwaysOnTop(
                                                        BaseModulesResources.CanDataWillBeTransmittedOnVci2PortOfCanHub,
                                                        BaseModulesResources.Warning,
                                                        MessageBoxButton.OK,
                                                        MessageBoxImage.Exclamation,
                                                        MessageBoxResult.OK);
                            }

                            vci2Port.Mode = CanHubPortMode.VBoxCan;
                            vci2Port.BaudRate = DefaultBaudRate.FiveHundred;
                            vci2Port.IsTerminationEnabled = true;
                        }
                        else
                        {
                            // A hub without a port list is set through its CanOut rate and Ch2Vci
                            // termination flag, mirroring the check.
                            canHub.CanHub.CanOut.BaudRate = DefaultBaudRate.FiveHundred;
                            canHub.CanHub.ActiveTermination |= CanTermination.Ch2Vci;
                        }

                        requiredTxIdentifiers.ForEach(txId => SetTxIdentifier(txId));
                        return;
                    }
                }

                // Bus configuration and Ch1Can termination are only written when the unit supports
                // bus swapping, just as the check only tests them then.
                if (vboxCan.VBoxCan.SupportsCanBusSwapping)
                {
                    vboxCan.VBoxCan.CanBusConfiguration = CanBusConfiguration.Can;
                }

                canPorts.CanPorts.First(cp => cp.PortType == CanPortType.Can).BaudRate = DefaultBaudRate.FiveHundred;

                if (vboxCan.VBoxCan.SupportsCanBusSwapping)
                {
                    vboxCan.VBoxCan.ActiveTermination |= CanTermination.Ch1Can;
                }

                requiredTxIdentifiers.ForEach(txId => SetTxIdentifier(txId));

                // Puts each listed output back on its default identifier and extended flag and
                // enables it; default ids with no output channel are skipped.
                void SetTxIdentifier(uint defaultId)
                {
                    var channel = vboxCan.VBoxCan.Output.FirstOrDefault(c => c.DefaultIdentifier == defaultId);
                    if (channel != null)
                    {
                        channel.Identifier = channel.DefaultIdentifier;
                        channel.IsExtended = channel.DefaultIsExtended;

                        channel.IsInUse = true;
                    }
                }
            }
        }

        /// <summary>
        /// Rebuilds the pass-through entries for the given table, but only when the IMU passes
        /// ImuOk and has a module entry. It first clears old entries for the listed identifiers,
        /// then writes one entry per table item, then turns off standard outputs that would send
        /// the same identifier.
        /// </summary>
        private static void SetImuAndCanPassThrough(SpeedSensorModule vbox, bool serialImuOnly, List<(uint identifier, bool isExtended, List<(RecordId imuId, byte outputChannel)> channels)> data)
        {
            if (vbox is IVBoxApi api && vbox is IImu vboxImu && vbox is ICanPassThrough canPassThrough && ImuOk(serialImuOnly, vboxImu.ImuId, api.MaximumNumberOfChannelPairsThatCanBeSentToDsp03, api.Modules) && 
                api.Modules.FirstOrDefault(m => m.VbbId == vboxImu.ImuId) != null)
            {
                foreach ((uint identifier, bool isExtended, List<(RecordId imuId, byte outputChannel)> channels) item in data)
                {
                    // Clearing matches on identifier alone, so standard and extended entries with
                    // that id are both cleared.
                    canPassThrough.CanPassThrough.Channels.Where(c => c.Identifier == item.identifier).ForEach(c =>
                        {
                            // The first available channel serves as the placeholder source for a
                            // cleared entry.
                            c.Channel0 = vbox.AvailableChannels.First();
                            c.Channel1 = vbox.AvailableChannels.First();
                            c.IsInUse = false;
                        });
                }

                var channel = canPassThrough.CanPassThrough.Channels.FirstOrDefault(c => !c.IsInUse);

                // Writing starts at the first free entry, or at 0 when every entry is in use.
                // Later items take the following indexes, wrapping at the end: with four entries
                // and the first free at 3, two items go to 3 and then 0.
                int counter = channel == null ? 0 : canPassThrough.CanPassThrough.Channels.IndexOf(channel);
                foreach ((uint identifier, bool isExtended, List<(RecordId imuId, byte outputChannel)> channels) item in data)
                {
                    canPassThrough.CanPassThrough.Channels[counter].Identifier = item.identifier;
                    canPassThrough.CanPassThrough.Channels[counter].IsExtended = item.isExtended;
                    canPassThrough.CanPassThrough.Channels[counter].Channel0 = GetAvailableChannel(item.channels, 0);
                    canPassThrough.CanPassThrough.Channels[counter].Channel1 = GetAvailableChannel(item.channels, 1);
                    canPassThrough.CanPassThrough.Channels[counter].IsInUse = true;
                    counter = counter == (canPassThrough.CanPassThrough.Channels.Count - 1) ? 0 : counter + 1;

                    // In-use standard outputs in VBox CAN, IMU CAN and ADAS CAN output that share
                    // the item's identifier and extended flag are switched off. This leaves the
                    // pass-through entry as the only sender of that identifier.
                    if (vbox is IVBoxCanOutput)
                    {
                        foreach (StandardCanOutputChannel outputChannel in ((IVBoxCanOutput)vbox).VBoxCan.Output.Where(o => CheckStandardCanOutputChannel(item, o)))
                        {
                            outputChannel.IsInUse = false;
                        }
                    }

                    if (vbox is IImu)
                    {
                        if (((IImu)vbox).ImuCanOutput?.Count > 0)
                        {
                            foreach (StandardCanOutputChannel outputChannel in ((IImu)vbox).ImuCanOutput?.Where(o => CheckStandardCanOutputChannel(item, o)))
                            {
                                outputChannel.IsInUse = false;
                            }
                        }
                    }

                    if (vbox is IAdasV2)
                    {
                        foreach (StandardCanOutputChannel outputChannel in ((IAdasV2)vbox).Adas.CanOutput.Where(o => CheckStandardCanOutputChannel(item, o)))
                        {
                            outputChannel.IsInUse = false;
                        }
                    }
                }
            }

            // Returns the available channel matching the index-th (IMU id, output channel) pair.
            // When the item lists fewer pairs, the first available channel fills the slot, so the
            // Elririx single-pair table leaves Channel1 on it. First throws if no channel matches.
            AvailableChannel GetAvailableChannel(List<(RecordId imuId, byte outputChannel)> channels, int index)
            {
                if (channels.Count <= index)
                {
                    return vbox.AvailableChannels.First();
                }

                return vbox.AvailableChannels.First(ac => CheckChannel(ac.Channel, channels[index]));
            }
        }

        /// <summary>
        /// Units without IImu are left unchanged, and units without IMU CAN support go through
        /// pass-through instead. Otherwise, if the IMU passes ImuOk and has IMU CAN outputs, all of
        /// them are selected and moved back to their default identifiers; the table is used only on
        /// the pass-through path.
        /// </summary>
        private static void SetImuCan(SpeedSensorModule vbox, bool serialImuOnly, List<(uint identifier, bool isExtended, List<(RecordId imuId, byte outputChannel)> channels)> data)
        {
            if (vbox is IImu vboxImu)
            {
                if (!vboxImu.IsImuCanSupported)
                {
                    SetImuAndCanPassThrough(vbox, serialImuOnly, data);
                    return;
                }

                if (vbox is IVBoxApi api && ImuOk(serialImuOnly, vboxImu.ImuId, api.MaximumNumberOfChannelPairsThatCanBeSentToDsp03, api.Modules))
                {
                    if (vbox is IImu imu && imu.ImuCanOutput?.Count > 0)
                    {
                        // Selection goes through the IMU's command, and only when the command
                        // reports it can execute.
                        if (vboxImu.SelectAllImuCan.CanExecute(null))
                        {
                            vboxImu.SelectAllImuCan.Execute(null);
                        }

                        imu.ImuCanOutput?.ForEach(i =>
                        {
                            i.Identifier = i.DefaultIdentifier;
                            i.IsExtended = i.DefaultIsExtended;
                        });
                    }
                }
            }
        }

        private static bool IsCanChannel(VBoxApiChannelBase channel, string name)
        {
            // Needs a CAN02 channel on identifier 1607 whose name equals the given name exactly.
            return channel is VBoxApiCan02Channel && ((VBoxApiCan02Channel)channel).Identifier == 1607 && string.Equals(((VBoxApiCan02Channel)channel).Name, name);
        }

        private static bool CheckChannel(object channel, (RecordId recordId, byte index) requiredChannel)
        {
            // Available channels hold a (RecordId, channel, ushort) tuple. A match needs the same
            // record id and a channel Index equal to the requested output channel number; anything
            // else, null included, fails.
            return channel is ValueTuple<RecordId, VBoxApiChannelBase, ushort> availableChannel && availableChannel.Item1 == requiredChannel.recordId &&
                   availableChannel.Item2.Index == requiredChannel.index;
        }

        private static bool CheckStandardCanOutputChannel((uint identifier, bool isExtended, List<(RecordId imuId, byte outputChannel)> channels) item, StandardCanOutputChannel o)
        {
            // Matches in-use outputs with the item's identifier and extended flag; the item's
            // channel list plays no part.
            return o.Identifier == item.identifier && o.IsExtended == item.isExtended && o.IsInUse;
        }
        #endregion

        #endregion
    }
}
