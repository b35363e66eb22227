/*
 * Keeps the view model's state and the device's EEPROM image in step for recent configuration
 * files, logging options, CAN bus settings and wheel speed inputs. UI and property-change events
 * arrive at the handlers, which translate enum choices into the numbers stored in `_model.eeprom`
 * and, after several changes, re-run the robot mode settings check. The wheel speed part builds
 * two CAN input channels, a lever arm offset and a vehicle database in `CreateWheelSpeed`. That
 * method must run before `SetWheelSpeedEepromData`, which writes into the input array it
 * allocates. `GetWheelSpeedEepromData` and `SetWheelSpeedEepromData` exchange the same three
 * EEPROM blocks as address and byte-array pairs. A static helper renames wheel speed signals in a
 * CAN package to one of four standard names.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.Composition;
using System.IO;
using System.Linq;
using System.Security;
using System.Windows;
using GalaSoft.MvvmLight.Messaging;
using Melmevo.CanPackage;
using Melmevo.Core;
using Melmevo.Core.Win;
using Melmevo.DataSource;
using Melmevo.Setup.VBox.Eeprom;
using Melmevo.Utilities;
using Melmevo.Utilities.Win;
using Melmevo.VBox.Setup.DataTypes;
using Melmevo.VBox.Setup.Eeprom;
using Melmevo.VBox.Setup.Properties;
using Melmevo.WPF.Utilities;

namespace Melmevo.VBox.Setup
{
    public partial class ViewModel : VBoxModule, ISupportsPitchRollCalibration, IRobotSetup, IVBoxApi, IKalmanFilter,
        IAdasV2, IAdas, ICanPassThrough, IRealTimeClock, IOutputConfigure, IFrontPanel, IBluetooth, IGetRevisions, IExternalBattery, IDebugMode, IElevationMask, ICurrentUniversalLeapSeconds, ICanHubV2, ICanHub, IVehicleDataBase, ISupportsReadOnlyModules, IDualAntenna, ISupportsInternalA2DCalibration, ICanBusUsage, IRobotBlend,
        IChannelInfo_tWheelSpeedInput, IWheelSpeedInput
    {
        #region Events and methods
        /// <summary>
        /// Recent configuration file event handler.
        /// </summary>
        /// <param name="param">The action attributes.</param>
        private void RecentConfigFile(RecentFileActionMessage param)
        {
            // Any action other than opening or removing a file is ignored.
            switch (param.Action)
            {
                case RecentFileAction.OpenFile:
                    // Loading needs the file to still exist on disk and the load command to be
                    // runnable now; if either test fails, the not-found message is shown instead.
                    if (File.Exists(param.File.FileName) && this.LoadSettings.CanExecute(null))
                    {
                        this.LoadSettings.Execute(param.File.FileName);
                    }
                    else
                    {
                        // The missing path is appended in brackets so the user can see which
                        // recent entry failed.
                        MessageBox.Show(BaseModulesResources.FileNotFound + Environment.NewLine + "(" + param.File.FileName + ")");
                    }

                    break;

                case RecentFileAction.RemoveFile:
                    // Nothing is removed here; the request is broadcast, and whichever recipient
                    // keeps the recent file list drops the entry.
                    Messenger.Default.Send(new UpdateRecentFileListMessage(param.File.FileName, false, RecentFileAction.RemoveFile));
                    break;
            }
        }

        /// <summary>
        /// Event handler for when the CAN outputs have been saved to a DBC file.
        /// </summary>
        /// <param name="fileName">Name of the file.</param>
        private void SaveCanOutputToDbcComplete(string fileName)
        {
            // A null or empty name, or a file that was not actually written, produces no
            // notification.
            if (!string.IsNullOrEmpty(fileName) && File.Exists(fileName))
            {
                // The token means only recipients registered for "SlidingInformationMessage"
                // receive this message.
                Messenger.Default.Send(new InformationMessage(Properties.VBox3iResources.CanOutputsSaved + Environment.NewLine + fileName, Properties.BaseModulesResources.Information), "SlidingInformationMessage");
            }
        }

        /// <summary>
        /// Shows or hides the CAN output with identifier 803 (0x323 in hex) and rebuilds its four
        /// 16-bit fields, 64 bits in all (eight bytes).
        /// </summary>
        private void ShowHideCanId0x323()
        {
            if (this.vBoxCan != null)
            {
                // The output is visible only while the IMU is in use; a null KalmanFilter counts
                // as not in use and hides it.
                this.vBoxCan.ShowHideOutput(new List<uint> { 803 }, this.KalmanFilter?.IsImuInUse ?? false);
                // If no output has default identifier 803, the channel layout is left as it was.
                var channel = ((SpeedSensorModule)this).VBoxCan.Output.FirstOrDefault(c => c.DefaultIdentifier == 803);
                if (channel != null)
                {
                    List<ChannelNameAndLength> channels = new List<ChannelNameAndLength>();

                    // Without IMU attitude data the same three 16-bit slots are kept as unused
                    // placeholders, so the status field stays at the same bit position in both
                    // layouts.
                    if (this.ImuAttitudeAvailable)
                    {
                        channels.Add(new ChannelNameAndLength(CanChannelDisplayNames.HeadingKalmanFilter, 16, Properties.VBoxCan.Heading_KF));
                        channels.Add(new ChannelNameAndLength(CanChannelDisplayNames.RollKalmanFilter, 16, Properties.VBoxCan.Roll_KF));
                        channels.Add(new ChannelNameAndLength(CanChannelDisplayNames.PitchKalmanFilter, 16, Properties.VBoxCan.Pitch_KF));
                    }
                    else
                    {
                        channels.Add(new ChannelNameAndLength(DefaultAdasChannelsDisplayNames.Unused, 16, Properties.VBoxCan.Unused));
                        channels.Add(new ChannelNameAndLength(DefaultAdasChannelsDisplayNames.Unused, 16, Properties.VBoxCan.Unused));
                        channels.Add(new ChannelNameAndLength(DefaultAdasChannelsDisplayNames.Unused, 16, Properties.VBoxCan.Unused));
                    }

                    // The status field is always last, whichever branch filled the first three
                    // slots.
                    channels.Add(new ChannelNameAndLength("Status KF", 16, Properties.VBoxCan.KFStatus));
                    channel.SetChannels(channels);
                }
            }
        }

        /// <summary>
        /// Applies one changed log option, named by propertyName, to the EEPROM image; the values
        /// are read from this.LogOptions, and property names not listed below are ignored.
        /// </summary>
        private void UpdateLogOptions(Melmevo.VBox.Setup.LogOptions logOptions, string propertyName, bool canRateEqualsLogRate = false)
        {
            switch (propertyName)
            {
                case "LogRate":
                    // Each LogRate maps to a fixed stored number; for example OneSecond stores 10
                    // and TenSecond stores 1.
                    switch (this.LogOptions.LogRate)
                    {
                        case LogRate.TwoHundredMillisecond:
                            this._model.eeprom.LoggerSettings.Rate = 50;
                            break;

                        case LogRate.FiveHundredMillisecond:
                            this._model.eeprom.LoggerSettings.Rate = 20;
                            break;

                        case LogRate.OneSecond:
                            this._model.eeprom.LoggerSettings.Rate = 10;
                            break;

                        case LogRate.TwoSecond:
                            this._model.eeprom.LoggerSettings.Rate = 5;
                            break;

                        case LogRate.TenSecond:
                            this._model.eeprom.LoggerSettings.Rate = 1;
                            break;

                        default:
                            // Any other LogRate value stores PreviewTimerUpdate.
                            this._model.eeprom.LoggerSettings.Rate = PreviewTimerUpdate;
                            break;
                    }

                    if (canRateEqualsLogRate)
                    {
                        // When asked, the CAN update rate takes the same number, converted to
                        // float, so both rates stay equal.
                        this._model.eeprom.CanBusSettings.UpdateRateHz = Convert.ToSingle(this._model.eeprom.LoggerSettings.Rate);
                    }

                    // A log rate change can make the current robot mode settings invalid, so they
                    // are checked again.
                    this.AreRobotModeSettingsStillOk(RobotSettingToCheck.LogRate);
                    break;

                case "StopLogDelay":
                    // The delay is stored in 200 ms steps, five per second; for example a
                    // StopLogDelay of 3 stores 15.
                    this._model.eeprom.LoggerSettings.PostTriggerDelay = Convert.ToUInt32(this.LogOptions.StopLogDelay) * 5; //base on 200ms resolution
                    break;

                case "SerialOutputRate":
                    this._model.eeprom.TelemetrySettings.Rs232.OutputRate = (byte)this.LogOptions.SerialOutputRate;
                    break;

                case "LogCondition":
                    // Every advanced logging entry is reset first: the first available channel,
                    // condition -1 and value 0. Because of this, switching the condition never
                    // leaves an earlier trigger behind. First throws if AvailableChannels is
                    // empty.
                    foreach (AdvancedLoggingChannel advancedLog in this.LogOptions.AdvancedLogOptions)
                    {
                        advancedLog.Channel = this.AvailableChannels.First();
                        advancedLog.Condition = (AdvancedLogCondition)(-1);
                        advancedLog.Value = 0;
                    }

                    switch (this.LogOptions.LogCondition)
                    {
                        // These conditions need no advanced entry, so the entries stay reset.
                        case LogCondition.Always:
                        case LogCondition.MaxSpeed:
                            break;

                        case LogCondition.MinSpeed:
                            // Looks for the channel backed by the Adas0 record at index 4. If none
                            // is found, entry 0 stays reset and no minimum speed trigger is set.
                            foreach (AvailableChannel channel in this.AvailableChannels)
                            {
                                if (channel.Channel is ValueTuple<VbbFile.RecordId, VBoxApiChannelBase, ushort> valueTuple && valueTuple.Item1 == VbbFile.RecordId.Adas0 && valueTuple.Item2.Index == 4)
                                {
                                    // Only entry 0 is used: it starts logging when the channel is
                                    // at or above the minimum GPS speed.
                                    this.LogOptions.AdvancedLogOptions[0].Channel = channel;
                                    this.LogOptions.AdvancedLogOptions[0].Condition = AdvancedLogCondition.GreaterOrEqual;
                                    this.LogOptions.AdvancedLogOptions[0].Value = (float)SpeedConstants.MinimumGpsSpeedKilometresPerHour;
                                    break;
                                }
                            }

                            break;

                        default:
                            // Any other LogCondition value is rejected with an exception.
                            throw new ArgumentException($"Unrecognised {nameof(LogCondition)} value - {propertyName}");
                    }

                    break;

                default:
                    break;
            }
        }

        /// <summary>
        /// Copies a changed CAN setting into the EEPROM image; senders that are not VBoxCan, and
        /// property names not listed, are ignored.
        /// </summary>
        private void VBoxCan_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            VBoxCan canBus = sender as VBoxCan;
            if (canBus != null)
            {
                switch (e.PropertyName)
                {
                    case "BitTimingSetting":
                        // Both bit timing register values come from the sender, so they are stored
                        // as a pair.
                        this._model.eeprom.CanBusSettings.Vci1BaudRate.Btr0 = canBus.Btr0;
                        this._model.eeprom.CanBusSettings.Vci1BaudRate.Btr1 = canBus.Btr1;
                        this.AreRobotModeSettingsStillOk(RobotSettingToCheck.CanBitTiming);
                        // The bit timing sets the bus speed, so the shown bus usage is worked out
                        // again.
                        UpdateCanBusUsage();
                        break;
                    case "ActiveTermination":
                        // ActiveTermination is read as bit flags: bit 0 enables termination on CAN
                        // 1 and bit 1 on VCI 1. For example 3 enables both and 2 enables only VCI
                        // 1.
                        this._model.eeprom.CanBusSettings.Can1Settings.TerminationEnabled = (((int)canBus.ActiveTermination) & 1) == 1;
                        this._model.eeprom.CanBusSettings.Vci1Settings.TerminationEnabled = (((int)canBus.ActiveTermination) & 2) == 2;
                        this.AreRobotModeSettingsStillOk(RobotSettingToCheck.CanTermination);
                        break;
                    case "IsCanDelayEnabled":
                        // Enabled is stored as -1 and disabled as 0.
                        this._model.eeprom.CanBusSettings.StablilisedOutput = canBus.IsCanDelayEnabled ? -1 : 0;
                        break;

                    case "CanBusConfiguration":
                        this._model.eeprom.CanBusSettings.Orientation = (int)canBus.CanBusConfiguration;
                        this.AreRobotModeSettingsStillOk(RobotSettingToCheck.CanBusConfiguration);
                        break;

                    case "UpdateRateHz":
                        // Uses the same mapping as the log rate, for example OneSecond to 10, but
                        // an unlisted rate stores 100 rather than PreviewTimerUpdate.
                        switch (canBus.UpdateRateHz)
                        {
                            case LogRate.TwoHundredMillisecond:
                                this._model.eeprom.CanBusSettings.UpdateRateHz = 50;
                                break;

                            case LogRate.FiveHundredMillisecond:
                                this._model.eeprom.CanBusSettings.UpdateRateHz = 20;
                                break;

                            case LogRate.OneSecond:
                                this._model.eeprom.CanBusSettings.UpdateRateHz = 10;
                                break;

                            case LogRate.TwoSecond:
                                this._model.eeprom.CanBusSettings.UpdateRateHz = 5;
                                break;

                            case LogRate.TenSecond:
                                this._model.eeprom.CanBusSettings.UpdateRateHz = 1;
                                break;

                            default:
                                this._model.eeprom.CanBusSettings.UpdateRateHz = 100;
                                break;
                        }

                        break;
                    default:
                        break;
                }
            }
        }

        #region Wheel Speed Stuff

        /// <summary>
        /// Gets or sets the lever arm offset for wheel speed
        /// </summary>
        public ImuLeverArmOffsets AntennaToWheelSpeedOffset
        {
            // IsWheelSpeedInputSupported is always true here, so the getter always returns the
            // offset and the setter always stores the value and raises the notification.
            get => this.IsWheelSpeedInputSupported ? this.gpsAntennaToWheelSpeedOffset : null;
            set
            {
                if (this.IsWheelSpeedInputSupported)
                {
                    this.gpsAntennaToWheelSpeedOffset = value;
                    this.RaisePropertyChanged("AntennaToWheelSpeedOffset");
                }
            }
        }

        /// <summary>
        /// Gets a value indicating whether a wheel speed input is supported or not.
        /// </summary>
        public bool IsWheelSpeedInputSupported => true;

        /// <summary>
        ///  Gets or sets a value indicating whether [use wheel speed module channels].
        /// </summary>
        public bool UseWheelSpeedModuleChannels
        {
            // The EEPROM flag is inverted: 0 means module channels are used, and any other stored
            // value reads as false. The setter only ever writes 0 or 1.
            get => this._model.eeprom.Imu_WheelSpeedFromCan == 0;
            private set => this._model.eeprom.Imu_WheelSpeedFromCan = value ? 0 : 1;
        }

        /// <summary>
        /// Mirrors its Source from WheelSpeedVehicleDataBase through the handler set up in
        /// CreateWheelSpeed.
        /// </summary>
        public VehicleEcuDataBase VehicleDataBase
        {
            get => this.vehicleDataBase;
            private set
            {
                this.vehicleDataBase = value;
                this.RaisePropertyChanged("VehicleDataBase");
            }
        }

        public VehicleEcuDataBase VehicleEcuDataBaseInUse
        {
            get => this.vehicleEcuDataBaseInUse;
            set
            {
                this.vehicleEcuDataBaseInUse = value;
                this.RaisePropertyChanged("VehicleEcuDataBaseInUse");
                // CanDataBase is raised as well, so bindings to it refresh when the database in
                // use changes.
                this.RaisePropertyChanged("CanDataBase");
            }
        }

        /// <summary>
        /// Gets or sets the can module channels.
        /// </summary>
        public CanModuleChannel[] WheelSpeedInputs
        {
            get => this.wheelSpeedInputs;
            // Replaces the whole array; the PropertyChanged handlers are attached to the elements
            // in CreateWheelSpeed.
            set
            {
                this.wheelSpeedInputs = value;
                this.RaisePropertyChanged("WheelSpeedInputs");
            }
        }

        /// <summary>
        /// Gets or sets the wheel speed module channels.
        /// </summary>
        public ChannelInfo_t[] WheelSpeedModuleChannels
        {
            get => this.wheelSpeedModuleChannels;
            set
            {
                this.wheelSpeedModuleChannels = value;
                this.RaisePropertyChanged("WheelSpeedModuleChannels");
            }
        }

        /// <summary>
        /// Database used to pick wheel speed signals. When its Data changes, signal names are
        /// normalised by CheckDataBaseForRecognisedChannelNames.
        /// </summary>
        public VehicleEcuDataBase WheelSpeedVehicleDataBase
        {
            get => this.wheelSpeedVehicleDataBase;
            private set
            {
                this.wheelSpeedVehicleDataBase = value;
                this.RaisePropertyChanged("WheelSpeedVehicleDataBase");
            }
        }

        /// <summary>
        /// Renames wheel speed signals in every manufacturer and model of the package, in place, to
        /// WSPD_FL, WSPD_FR, WSPD_RL or WSPD_RR so they can be matched by one name. A null package
        /// is left alone.
        /// </summary>
        internal static void CheckDataBaseForRecognisedChannelNames(Melmevo.CanPackage.PackageData data)
        {
            // Known spellings for each wheel are grouped into four lists; a name that matches no
            // list keeps its Type.
            string[] frontLeftChannelNames = new string[] {"Front_Left_Wheel_Speed",
        "WSPD_FL",
        "FL_WS",
        "WhSpd_LF",
        "1_FL_WS",
        "WhAngVlcFL",
        "Wheel_FL",
        "FLWS",
        "FL_Wheel_Speed",
        "WhSpd_FL",
        "WSS_FLH",
        "WheelSpeedFL",
        "WS_FL",
        "FL_WSPD",
        "WhlSpdFL",
        "WSS_FL",
        "FL_Whspd",
        "FL_Wheelspeed",
        "nWheelFL",
        "FL_Speed",
        "WheelSpeedFrL",
        "WSP_FL",
        "FL_WSpd",
        "LF_Wheel_Speed",
        "Wheel_Speed_FL",
        "Left_Wheel_Speed_(Driven)",
        "WhlGrndVlctyLftDrvn",
        "WSS1_FL_KMH",
        "WSS1_FL_MPH",
        "Wspd_FL",
        "WhlRPM_FL",
        "WheelSpd_FL",
        "BMW_FLWSP",
        "Speed_FL",
        "MB_FLWSP",
        "FLWSPD",
        "FL_wspd",
        "GTR_WS_FL",
        "WhlFl_W_Meas",
        "DVL",
        "FrontLeftWheelSpeed",
        "Wheel_Speed_FL_kph",
        "WSPD_FLH",
        "WSS_LF",
        "vwheel_fl",
        "flSpeed",
        "psm_wheelspeed_FL",
        "ESP_wheelSpeedFrL_HS",
        "FORD_WSFL",
        "WHL_SPD_FRNT_L",
        "WHL_SPD_FL",
        };

            string[] frontRightChannelNames = new string[] {"WheelSpeed_FR",
        "Front_Right_Wheel_Speed",
        "WSPD_FR",
        "FR_WS",
        "WhSpd_RF",
        "2_FR_WS",
        "WhAngVlcFR",
        "Wheel_FR",
        "FRWS",
        "FR_Wheel_Speed",
        "WhSpd_FR",
        "Front_right_Wheel_Speed",
        "WSS_FRH",
        "WheelSpeedFR",
        "WS_FR",
        "FR_WSPD",
        "WhlSpdFR",
        "WSS_FR",
        "FR_Whspd",
        "FR_Wheelspeed",
        "nWheelFR",
        "FR_Speed",
        "WheelSpeedFrR",
        "WSP_FR",
        "FR_WSpd",
        "RF_Wheel_Speed",
        "Wheel_Speed_FR",
        "Right_Wheel_Speed_(Driven)",
        "WhlGrndVlctyRtDrvn",
        "WSS2_FR_KMH",
        "WSS2_FR_MPH",
        "WhlSpd_FR",
        "Wspd_FR",
        "WhlRPM_FR",
        "WheelSpd_FR",
        "BMW_FRWSP",
        "Speed_FR",
        "MB_FRWSP",
        "FR_wspd",
        "GTR_WS_FR",
        "WhlFr_W_Meas",
        "DVR",
        "FrontRightWheelSpeed",
        "Wheel_Speed_FR_kph",
        "WSPD_FRH",
        "WSS_RF",
        "vwheel_fr",
        "frSpeed",
        "psm_wheelspeed_FR",
        "ESP_wheelSpeedFrR_HS",
        "FORD_WSFR",
        "WHL_SPD_FRNT_R",
        "WHL_SPD_FR",
        };

            string[] rearLeftChannelNames = new string[] {"Rear_Left_Wheel_Speed",
        "WSPD_RL",
        "RL_WS",
        "WhSpd2_LR",
        "3_RL_WS",
        "WhAngVlcRL",
        "Wheel_RL",
        "RLWS",
        "RL_Wheel_Speed",
        "WhSpd_RL",
        "WhSpd_LR",
        "WSS_RLH",
        "WheelSpeedRL",
        "WS_RL",
        "RL_WSPD",
        "WhlSpdRL",
        "WSS_RL",
        "WSS_RL_2",
        "RL_Whspd",
        "RL_Wheelspeed",
        "nWheelRL",
        "RL_Speed",
        "WheelSpeedReL",
        "WSP_RL",
        "RL_WSpd",
        "LR_Wheel_Speed",
        "Wheel_Speed_RL",
        "Left_Wheel_Speed_(Non-Driven)",
        "WhlGrndVlctyLftNnDrvn",
        "WSS3_RL_KMH",
        "WSS3_RL_MPH",
        "WhlSpd_RL",
        "Wspd_RL",
        "WhlRPM_RL",
        "WheelSpd_RL",
        "BMW_RLWSP",
        "Speed_RL",
        "MB_RLWSP",
        "RLWSPD",
        "RL_wspd",
        "GTR_WS_RL",
        "WhlRl_W_Meas",
        "DHL",
        "RearLeftWheelSpeed",
        "Wheel_Speed_RL_kph",
        "WSPD_RLH",
        "WSS_LR",
        "vwheel_rl",
        "rlSpeed",
        "psm_wheelspeed_RL",
        "ESP_wheelSpeedReL_HS",
        "FORD_WSRL",
        "WHL_SPD_REAR_L",
        "WHL_SPD_RL",
        };

            string[] rearRightChannelNames = new string[] {"Rear_Right_Wheel_Speed",
        "WSPD_RR",
        "RR_WS",
        "WhSpd1_RR",
        "4_RR_WS",
        "WhAngVlcRR",
        "Wheel_RR",
        "RRWS",
        "RR_Wheel_Speed",
        "WhSpd_RR",
        "WSS_RRH",
        "WheelSpeedRR",
        "WS_RR",
        "RR_WSPD",
        "WhlSpdRR",
        "WSS_RR",
        "WSS_RR_2",
        "RR_Whspd",
        "RR_Wheelspeed",
        "nWheelRR",
        "RR_Speed",
        "WheelSpeedReR",
        "WSP_RR",
        "RR_WSpd",
        "Wheel_Speed_RR",
        "Right_Wheel_Speed_(Non-Driven)",
        "WhlGrndVlctyRtNnDrvn",
        "WSS4_RR_KMH",
        "WSS4_RR_MPH",
        "WhlSpd_RR",
        "Wspd_RR",
        "WhlRPM_RR",
        "WheelSpd_RR",
        "BMW_RRWSP",
        "Speed_RR",
        "MB_RRWSP",
        "RRWSPD",
        "RR_wspd",
        "GTR_WS_RR",
        "WhlRr_W_Meas",
        "DHR",
        "RearRightWheelSpeed",
        "Wheel_Speed_RR_kph",
        "WSPD_RRH",
        "vwheel_rr",
        "rrSpeed",
        "psm_wheelspeed_RR",
        "ESP_wheelSpeedReR_HS",
        "FORD_WSRR",
        "WHL_SPD_REAR_R",
        "WHL_SPD_RR",
        };

            // The lists are built before this check, so a null package still pays for building
            // them.
            if (data == null)
            {
                return;
            }

            foreach (Manufacturer manufacturer in data.Manufacturers)
            {
                foreach (Melmevo.CanPackage.Model carModel in manufacturer.Models)
                {
                    foreach (Signal singleSig in carModel.Signals)
                    {
                        // The prefix test runs before the lists and ignores case; the 12
                        // characters of "Wheel Speed " are replaced, so "Wheel Speed FL" becomes
                        // "WSPD_FL".
                        if (singleSig.Type.StartsWith("Wheel Speed ", StringComparison.InvariantCultureIgnoreCase))
                        {
                            singleSig.Type = "WSPD_" + singleSig.Type.Substring(12);
                        }
                        else if (frontLeftChannelNames.Contains(singleSig.Type))
                        {
                            singleSig.Type = "WSPD_FL";
                        }
                        else if (frontRightChannelNames.Contains(singleSig.Type))
                        {
                            singleSig.Type = "WSPD_FR";
                        }
                        else if (rearLeftChannelNames.Contains(singleSig.Type))
                        {
                            singleSig.Type = "WSPD_RL";
                        }
                        else if (rearRightChannelNames.Contains(singleSig.Type))
                        {
                            singleSig.Type = "WSPD_RR";
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns the three wheel speed EEPROM blocks, each paired with the address it belongs at,
        /// in the form SetWheelSpeedEepromData accepts.
        /// </summary>
        public List<(uint eepromAddress, byte[] data)> GetWheelSpeedEepromData()
        {
            List<(uint address, byte[] data)> dataToReturn = new List<(uint address, byte[] data)>();
            byte[] data = StructureFunctions.StructureToByteArray(this._model.eeprom.ImuWheelSpeed1);
            dataToReturn.Add((800, data));

            data = StructureFunctions.StructureToByteArray(this._model.eeprom.ImuWheelSpeed2);
            dataToReturn.Add((816, data));

            // The lever arm block is the X, Y and Z values serialised one after another into a
            // single array.
            byte[] dataX = StructureFunctions.StructureToByteArray(this._model.eeprom.ImuIntegrationSettings.Ant2Wss.X);
            byte[] dataY = StructureFunctions.StructureToByteArray(this._model.eeprom.ImuIntegrationSettings.Ant2Wss.Y);
            byte[] dataZ = StructureFunctions.StructureToByteArray(this._model.eeprom.ImuIntegrationSettings.Ant2Wss.Z);
            // The combined buffer is sized from the three parts, so each copy starts where the one
            // before it ended.
            data = new byte[dataX.Length + dataY.Length + dataZ.Length];
            dataX.CopyTo(data, 0);
            dataY.CopyTo(data, dataX.Length);
            dataZ.CopyTo(data, dataX.Length + dataY.Length);
            dataToReturn.Add((4192, data));

            return dataToReturn;
        }

        /// <summary>
        /// Applies EEPROM blocks read back from the device. The work is run on the WPF dispatcher
        /// with Invoke, which blocks the caller until it is done, because it changes objects bound
        /// to the UI.
        /// </summary>
        public void SetWheelSpeedEepromData(List<(uint eepromAddress, byte[] data)> newData)
        {
            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                foreach (var item in newData)
                {
                    var address = item.eepromAddress;
                    byte[] data = item.data;

                    // Requires CreateWheelSpeed to have run first, since the new channel is
                    // written by reference into the wheelSpeedInputs array it allocates.
                    if (address == 800) //IMU_WHEELSPEED_1
                    {
                        this.CreateWheelSpeedInputs((Can02Data_t)StructureFunctions.Create(data, typeof(Can02Data_t)), "WheelSpd 1", ref this.wheelSpeedInputs[0]);
                        // The rebuilt channel is then written back into the EEPROM structure, so
                        // the view and the stored image agree.
                        UpdateImuWheelSpeed((VciChannel)this.wheelSpeedInputs[0], ref this._model.eeprom.ImuWheelSpeed1);
                    }
                    else if (address == 816) //IMU_WHEELSPEED_2
                    {
                        this.CreateWheelSpeedInputs((Can02Data_t)StructureFunctions.Create(data, typeof(Can02Data_t)), "WheelSpd 2", ref this.wheelSpeedInputs[1]);
                        UpdateImuWheelSpeed((VciChannel)this.wheelSpeedInputs[1], ref this._model.eeprom.ImuWheelSpeed2);
                    }
                    else if (address == 4192)
                    {
                        // The lever arm block must hold at least 24 bytes, three groups of eight.
                        doubleUnion dU = new doubleUnion();
                        for (int i = 0; i < 3; i++)
                        {
                            // In each group the first byte goes to the most significant field of
                            // the union, so the bytes are read most significant first.
                            dU.b7_MSB = data[(i * 8) + 0];
                            dU.b6 = data[(i * 8) + 1];
                            dU.b5 = data[(i * 8) + 2];
                            dU.b4 = data[(i * 8) + 3];
                            dU.b3 = data[(i * 8) + 4];
                            dU.b2 = data[(i * 8) + 5];
                            dU.b1 = data[(i * 8) + 6];
                            dU.b0_LSB = data[(i * 8) + 7];
                            // The groups are stored in the order Y, X, Z, as this switch assigns
                            // them.
                            switch (i)
                            {
                                case 0:
                                    this._model.eeprom.ImuIntegrationSettings.Ant2Wss.Y = dU.data;
                                    break;

                                case 1:
                                    this._model.eeprom.ImuIntegrationSettings.Ant2Wss.X = dU.data;
                                    break;

                                case 2:
                                    this._model.eeprom.ImuIntegrationSettings.Ant2Wss.Z = dU.data;
                                    break;
                            }
                        }
                        // The values just stored are pushed into the offset object so the view
                        // shows the new lever arm.
                        this.AntennaToWheelSpeedOffset.SetOffsetValue((double)this._model.eeprom.ImuIntegrationSettings.Ant2Wss.X, (double)this._model.eeprom.ImuIntegrationSettings.Ant2Wss.Y, (double)this._model.eeprom.ImuIntegrationSettings.Ant2Wss.Z);
                    }
                    else
                    {
                        // An unknown address throws part way through; blocks earlier in the list
                        // have already been applied.
                        throw new ArgumentException(String.Format("Invalid address for SetWheelSpeedEepromData : {0}", address));
                    }
                }
            }));

        }

        /// <summary>
        /// Replaces the offset the caller holds by reference. The handler is removed from the old
        /// instance first, so the old object no longer calls back after it is replaced.
        /// </summary>
        private void CreateLeverArmOffset(ref ImuLeverArmOffsets leverArmOffset, double rightLeft, double aheadBehind, double aboveBelow, PropertyChangedEventHandler leverArmOffsetPropertyChanged)
        {
            if (leverArmOffset != null)
            {
                leverArmOffset.PropertyChanged -= leverArmOffsetPropertyChanged;
            }
            leverArmOffset = new ImuLeverArmOffsets(rightLeft, aheadBehind, aboveBelow, true, true, true);
            leverArmOffset.PropertyChanged += leverArmOffsetPropertyChanged;
        }

        private void CreateWheelSpeed()
        {
            // Only signals that pass the wheel speed channel filter and use km/h are offered.
            this.WheelSpeedVehicleDataBase = new VehicleEcuDataBase(false, SpeedSensorModule.WheelSpeedChannelFilter, requiredUnitType: ObdUnitTypes.kmPerHour);

            this.WheelSpeedVehicleDataBase.PropertyChanged += (s, e) =>
            {
                // A change of Source is copied to VehicleDataBase, which must already be set by
                // then, and CanDataBase is raised so bindings refresh.
                if (string.Equals(e.PropertyName, "Source"))
                {
                    this.VehicleDataBase.Source = this.WheelSpeedVehicleDataBase.Source;
                    this.RaisePropertyChanged("CanDataBase");
                }
                else if (string.Equals(e.PropertyName, "Data"))
                {
                    // Newly loaded data is normalised at once, so the wheel speed names are
                    // standard before any signal is picked.
                    CheckDataBaseForRecognisedChannelNames(this.WheelSpeedVehicleDataBase.Data);
                }
            };
            ClearWheelSpeedInput = new Melmevo.Core.Win.MelmevoCommand(new Melmevo.Core.MelmevoCommand.ICommandOnExecute(ExecuteClearWheelSpeedInput), new Melmevo.Core.MelmevoCommand.ICommandOnCanExecute(CanClearWheelSpeedInput));
            // The EEPROM Y value becomes right/left, X becomes ahead/behind and Z becomes
            // above/below.
            this.CreateLeverArmOffset(ref this.gpsAntennaToWheelSpeedOffset, (double)this._model.eeprom.ImuIntegrationSettings.Ant2Wss.Y, (double)this._model.eeprom.ImuIntegrationSettings.Ant2Wss.X, (double)this._model.eeprom.ImuIntegrationSettings.Ant2Wss.Z, this.AntennaToWheelSpeedOffsetPropertyChanged);

            // Fixed at two inputs; SetWheelSpeedEepromData relies on indexes 0 and 1 being
            // present.
            this.wheelSpeedInputs = new CanModuleChannel[2];
            this.CreateWheelSpeedInputs(this._model.eeprom.ImuWheelSpeed1, "Wheel Speed 1", ref this.wheelSpeedInputs[0]);
            this.CreateWheelSpeedInputs(this._model.eeprom.ImuWheelSpeed2, "Wheel Speed 2", ref this.wheelSpeedInputs[1]);

            for (int i = 0; i < this.wheelSpeedInputs.Length; i++)
            {
                // The handler is attached only after both inputs exist, so a channel replaced
                // later does not have it unless it is attached again.
                this.wheelSpeedInputs[i].PropertyChanged += this.eh;
            }

            // Module channel entries are read from the EEPROM image at setup time and are not kept
            // in sync afterwards by this method.
            this.wheelSpeedModuleChannels = new ChannelInfo_t[2];
            this.wheelSpeedModuleChannels[0] = this._model.eeprom.Imu_WheelSpeedModuleChannel1;
            this.wheelSpeedModuleChannels[1] = this._model.eeprom.Imu_WheelSpeedModuleChannel2;
        }

        #endregion Wheel Speed Stuff

        #endregion Events and methods
    }
}
