/*
 * Configures a VBox unit by editing an in-memory copy of its EEPROM structure (Model.eeprom) and
 * mirroring it into bindable properties, commands and child objects for a WPF view. Setters and
 * change handlers write straight into Model.eeprom, so that structure is the single shared state;
 * saving serialises it to bytes, and editing keeps a byte snapshot in BackupModel for cancelling.
 * Serial-port notifications drive the live data: NMEA TXT, RMC and GSA sentences are parsed into
 * the unit's day, date, distances, speed, position and satellite count. CAN settings pass both
 * ways between the bit-timing registers, the baud-rate choice and the per-channel VCI entries.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.Composition;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using Melmevo.Comms.Serial;
using Melmevo.Core;
using Melmevo.DataSource;
using Melmevo.FileRoutines;
using Melmevo.Setup;
using Melmevo.VBox.Setup.Properties;
using Melmevo.WPF.Utilities;
using GalaSoft.MvvmLight.Messaging;

namespace Melmevo.VBox.Setup
{
    [MelmevoModule(UnitType = new short[] { 15786, 16554, 16810, 17066 })]
    public partial class ViewModel : MelmevoGpsModule, ILogging, IVBoxSerialOutput, IDebugMode
    {
        #region Public variables and controls

        // Distance text taken from TXT field 8, cut at the '*'; set to "0" when parsing fails.
        string accumulativeDistance;
        // Byte snapshot of Model taken by BeginEdit; CancelEdit restores from it, and EndEdit
        // replaces it with a model built from an empty array.
        Model BackupModel;
        // Live values filled from RMC and GSA sentences; exposed read-only through CurrentData.
        VBoxData currentData;
        // Non-null only while the custom baud-rate dialog is open; the close callback sets it back
        // to null.
        SetCanBaudRateViewModel customBaudRateViewModel;
        // Passed by ref to VBoxCan.ApplyBaudRate and read by VciBaudRateKHz when the baud rate is
        // CUSTOM.
        BitTimingSetting customBitTimingSetting;
        string distanceSincePowerUp;
        // Holds the EEPROM structure that nearly every property reads and writes; it is assigned
        // in CreateModel and swapped back by CancelEdit.
        Model Model;
        // Created lazily from the EEPROM on first read of LogOptions, with a handler that writes
        // changes back.
        LogOptions logOptions;
        // Filled only as an out argument each time the BitTimingSetting getter runs.
        NumberOfSamples numberOfSamples;
        ICommand resetTotalDistance;
        ICommand setCustomBaudRate;
        DateTime unitDateTime;
        DaysOfWeek unitDay;
        VbMicroVci vci;

        #endregion

        /// <summary>
        /// Constructor of the module. Loads the selected file if there is one, otherwise loads defaults.
        /// Initializes commands for use in the GUI.
        /// </summary>
        /// <param name="moduleSetup">Discovery information about the module from MEF</param>
        [ImportingConstructor]
        public ViewModel([Import("ModuleSetup")] ModuleSetup moduleSetup)
            : base(moduleSetup, Assembly.GetExecutingAssembly())
        {
            // Model must already be assigned by the time this body runs, because the VCI is built
            // from the EEPROM here. It counts as enabled only when VciEnabled equals exactly 170,
            // so any other stored byte reads as disabled.
            vci = new VbMicroVci(UnitType, Model.eeprom.VciEnabled == 170, Model.eeprom.InternalVci, null);
            Vci.PropertyChanged += (s, e) =>
                {
                    if (string.Equals(e.PropertyName, "IsEnabled"))
                    {
                        // Keeps the stored flag in step with the UI: 170 when enabled, 85 when
                        // disabled.
                        Model.eeprom.VciEnabled = vci.IsEnabled ?
                            (byte)170 : (byte)85;

                        // Disabling resets the CAN rate to 500K; through the VciBaudRate setter
                        // this also rewrites CanBtr0 and CanBtr1.
                        if (!vci.IsEnabled)
                        {
                            VciBaudRate = DefaultBaudRate.BAUD_500K;
                        }
                    }
                };
            // Each channel edit rewrites that channel's whole EEPROM entry through
            // VciChannelPropertyChanged, whichever property changed.
            foreach (VciChannel vciChannel in Vci.Channels)
            {
                vciChannel.PropertyChanged += VciChannelPropertyChanged;
            }
            LoadCanDataBase = new MelmevoCommand(ExecuteLoadCanDataBase, CanExecuteLoadCanDataBase);
            // The port's change events feed the live display: NMEA updates are parsed, and a
            // VBoxData update clears the GPS engine's UTC time.
            Port.PropertyChanged += (s, e) =>
                {
                    if (string.Equals(e.PropertyName, "NmeaData"))
                    {
                        ExtractNmeaTxtData();
                    }
                    else if (string.Equals(e.PropertyName, "VBoxData"))
                    {
                        // Uses the field rather than the Gps property, so a notification never
                        // creates the engine as a side effect.
                        if (gps != null)
                        {
                            gps.UtcTime = null;
                        }
                    }
                };
        }

        #region Public Methods

        /// <summary>
        /// Returns the Can Addresses of the Logged and Tement Channels
        /// </summary>
        /// <param name="logChannels2"></param>
        /// <param name="telemetryChannels2"></param>
        public void GetCanLogTelemAddresses(out uint logChannels2, out uint telemetryChannels2)
        {
            // Fixed values, returned without any exchange with the unit.
            logChannels2 = 70;
            telemetryChannels2 = 78;
        }

        /// <summary>
        /// Gets the gps revision number and hardware type.
        /// </summary>
        /// <param name="gpsRevision">Revision of the GPS</param>
        /// <returns>Type of gps hardware found</returns>
        public override GpsEngineType GetGpsRevision(out string gpsRevision)
        {
            // The revision string comes from the port, but the engine type reported is always
            // VBoxMicro.
            gpsRevision = Port.GetGpsRevision();
            return GpsEngineType.VBoxMicro;
        }

        /// <summary>
        /// Turns off quiet mode on the VBox as this may have been left on from firmware update
        /// only if the unit is not receiving RTCM correction data
        /// </summary>
        /// <param name="port">The current comm port</param>
        public void RestartComms(ComPort port)
        {
            // Quiet mode is only switched off when the port is not already receiving comms;
            // otherwise the unit is left as it is.
            if (!port.IsReceivingComms)
            {
                port.SetQuiet_StandardProtocol(false, false);
            }
        }

        /// <summary>
        /// Begins editing the module and creates the BackupModel.
        /// </summary>
        public override void BeginEdit()
        {
            // A second BeginEdit while editing does nothing, so the first snapshot is kept.
            if (!IsEditing)
            {
                // The backup is rebuilt from the serialised bytes of the EEPROM, so later edits to
                // Model.eeprom cannot change it.
                BackupModel = new Model(StructureFunctions.StructureToByteArray(Model.eeprom));
                IsEditing = true;
            }
        }

        /// <summary>
        /// Rejects changes made to the module and restores the Model from backup.
        /// </summary>
        public override void CancelEdit()
        {
            if (IsEditing)
            {
                // Model and BackupModel are passed by ref so the shared overload can replace the
                // live model with the backup.
                CancelEdit(ref Model, ref BackupModel);
            }
        }
        /// <summary>
        /// Clears the debug mode on the unit.
        /// </summary>        
        public void ClearDebugMode()
        {   //Special code, 0x52
            // Sends special code 0x52 with a two-byte zero payload.
            Port.UploadToUnit_StandardProtocol(0x52, new List<byte> { 0, 0 });
        }

        /// <summary>
        /// Accepts changes made to the module and updates the BackupModel.
        /// </summary>
        public override void EndEdit()
        {
            if (IsEditing)
            {
                // After acceptance the backup is no longer needed, so it is replaced by a model
                // built from an empty byte array.
                BackupModel = new Model(new byte[] { });
                IsEditing = false;
            }
        }
        #endregion

        /// <summary>
        /// Creates the model from the raw EEPROM data.
        /// </summary>
        /// <param name="data">The raw byte data for the model</param>
        protected override void CreateModel(byte[] data)
        {
            // Every Model-backed property reads from this new structure from now on, and a copy of
            // the raw bytes is kept alongside it.
            Model = new Model(data);
            CreateCopyOfOriginalEeprom(data);
        }

        /// <summary>
        /// Loads the module settings on a background task.
        /// </summary>
        /// <param name="param">The parameter from the bound command</param>
        protected override void ExecuteLoadSettings(object param)
        {
            // The command parameter is ignored; loading runs on a background task so the UI thread
            // is not blocked while the unit is read.
            Task.Factory.StartNew(() =>
            {
                LoadStandAloneModuleSettings(null, true, 170);
            });
        }

        /// <summary>
        /// Executes the saving of the settings.
        /// </summary>
        /// <param name="param">The file path </param>
        protected override void ExecuteSaveSettings(object param)
        {
            // The saved file combines the unit identity (type, subtype, firmware version, serial
            // number) with the serialised EEPROM bytes, and the result is passed to
            // OnSettingsSaved.
            OnSettingsSaved(MelmevoSettingsFiles.Save(UnitType, SubType, Version, SerialNumber, GetEepromDataAsByteList().ToArray()));
        }

        // Serialises the current EEPROM structure to bytes in the layout that StructureFunctions
        // produces.
        public override List<byte> GetEepromDataAsByteList()
        {
            return StructureFunctions.StructureToByteArray(Model.eeprom).ToList();
        }

        // The size is the marshalled size of the EEPROM structure, which is also the minimum
        // length SetEepromSpecialCode accepts.
        protected override int GetEepromSize()
        {
            return Marshal.SizeOf(Model.eeprom);
        }

        // Overwrites part of an outgoing EEPROM image with a code read back from the unit, so the
        // unit's own value is kept on upload.
        protected override void SetEepromSpecialCode(List<byte> data)
        {
            // Data shorter than the structure is rejected before any exchange with the unit
            // happens.
            if (data.Count < GetEepromSize())
            {
                throw new ArgumentException("SetEepromSpecialCode length of data does not match EEPROM structure");
            }
            //Get special code.
            List<byte> specialCode = Port.DownloadFromUnit_StandardProtocol(1, 0x41);
            // The downloaded bytes are copied from index 1 onward; byte 0 of the image is never
            // touched.
            for (int i = 0; i < specialCode.Count; i++)
            {
                data[1 + i] = specialCode[i];
            }
        }

        #region Log data helpers

        // Converts the stored skip-rate value into a LogRate. The case comments show that the
        // stored value is one less than the labelled skip rate, so 49 gives 50 Hz. Any value that
        // is not listed, including 10 to 18 and 25, leaves the 1 Hz default.
        static void GetLogRate(ushort logSkipRate, out LogRate logRate)
        {
            logRate = LogRate.HZ_1_000;
            switch (logSkipRate)
            {
                case 0:
                    logRate = LogRate.HZ_1_000;
                    break;
                case 1:
                    logRate = LogRate.HZ_2_000;
                    break;
                case 2:
                    logRate = LogRate.HZ_3_333;
                    break;
                case 3:
                    logRate = LogRate.HZ_4_000;
                    break;
                case 4:
                    logRate = LogRate.HZ_5_000;
                    break;
                case 5:
                    logRate = LogRate.HZ_5_988;
                    break;
                case 6:
                    logRate = LogRate.HZ_6_998;
                    break;
                case 7:
                    logRate = LogRate.HZ_8_000;
                    break;
                case 8:
                    logRate = LogRate.HZ_9_001;
                    break;
                case 9:
                    logRate = LogRate.HZ_10_000;
                    break;

                // These values are named only to fall through, so they keep the 1 Hz default.
                case 10:
                case 11:
                case 12:
                case 13:
                case 14:
                case 15:
                case 16:
                case 17:
                case 18:
                    break;

                case 19:
                    logRate = LogRate.HZ_20_000;
                    break;

                case 29: // Skip rate 30
                    logRate = LogRate.HZ_30_030;
                    break;

                case 39: // Skip rate 40
                    logRate = LogRate.HZ_40_000;
                    break;

                case 49: // Skip rate 50
                    logRate = LogRate.HZ_50_000;
                    break;

                case 59: // Skip rate 60
                    logRate = LogRate.HZ_59_880;
                    break;

                case 69: // Skip rate 70
                    logRate = LogRate.HZ_69_930;
                    break;

                case 79: // Skip rate 80
                    logRate = LogRate.HZ_80_000;
                    break;

                case 89: // Skip rate 90
                    logRate = LogRate.HZ_90_090;
                    break;

                case 99: // Skip rate 100
                    logRate = LogRate.HZ_100_000;
                    break;

                case 199: // Skip rate 200
                    logRate = LogRate.HZ_200_000;
                    break;

                case 299: // Skip rate 300
                    logRate = LogRate.HZ_303_030;
                    break;

                case 399: // Skip rate 400
                    logRate = LogRate.HZ_400_000;
                    break;

                case 499: // Skip rate 500
                    logRate = LogRate.HZ_500_000;
                    break;

                case 599: // Skip rate 600
                    logRate = LogRate.HZ_588_235;
                    break;
            }
        }

        // Inverse of GetLogRate: each LogRate listed here maps back to the value GetLogRate reads,
        // so 30.03 Hz gives 29, and 29 reads back as 30.03 Hz. A rate that is not listed leaves
        // the ref value unchanged.
        void SetLogSkipRate(LogRate logRate, ref ushort logSkipRate)
        {
            switch (logRate)
            {
                case LogRate.HZ_1_000:
                    logSkipRate = 0;
                    break;
                case LogRate.HZ_2_000:
                    logSkipRate = 1;
                    break;
                case LogRate.HZ_3_333:
                    logSkipRate = 2;
                    break;
                case LogRate.HZ_4_000:
                    logSkipRate = 3;
                    break;
                case LogRate.HZ_5_000:
                    logSkipRate = 4;
                    break;
                case LogRate.HZ_5_988:
                    logSkipRate = 5;
                    break;
                case LogRate.HZ_6_998:
                    logSkipRate = 6;
                    break;
                case LogRate.HZ_8_000:
                    logSkipRate = 7;
                    break;
                case LogRate.HZ_9_001:
                    logSkipRate = 8;
                    break;
                case LogRate.HZ_10_000:
                    logSkipRate = 9;
                    break;
                case LogRate.HZ_20_000:
                    logSkipRate = 19;
                    break;

                case LogRate.HZ_30_030:
                    logSkipRate = 29;
                    break;

                case LogRate.HZ_40_000:
                    logSkipRate = 39;
                    break;

                case LogRate.HZ_50_000:
                    logSkipRate = 49;
                    break;

                case LogRate.HZ_59_880:
                    logSkipRate = 59;
                    break;

                case LogRate.HZ_69_930:
                    logSkipRate = 69;
                    break;

                case LogRate.HZ_80_000:
                    logSkipRate = 79;
                    break;

                case LogRate.HZ_90_090:
                    logSkipRate = 89;
                    break;

                case LogRate.HZ_100_000:
                    logSkipRate = 99;
                    break;

                case LogRate.HZ_200_000:
                    logSkipRate = 199;
                    break;

                case LogRate.HZ_303_030:
                    logSkipRate = 299;
                    break;

                case LogRate.HZ_400_000:
                    logSkipRate = 399;
                    break;

                case LogRate.HZ_500_000:
                    logSkipRate = 499;
                    break;

                case LogRate.HZ_588_235:
                    logSkipRate = 599;
                    break;
            }
        }

        // Builds the LogOptions from the EEPROM and ties them back to it, so later changes made in
        // the UI update LogSkipRate and GpsMinimumSpeed.
        LogOptions CreateLogOptions(short unitType, ushort logSkipRate, ushort gpsMinimumSpeed)
        {
            LogRate logRate;
            GetLogRate(logSkipRate, out logRate);
            // The rate decoded from the EEPROM is the third argument; the second is fixed at 1 Hz
            // whatever the EEPROM holds.
            LogOptions temp = new LogOptions(unitType, LogRate.HZ_1_000, logRate, gpsMinimumSpeed);
            temp.PropertyChanged += (s, e) =>
                {
                    if (string.Equals(e.PropertyName, "LogRate"))
                    {
                        // The handler reads the Model field when the event fires, so it writes
                        // into whichever model is current at that moment.
                        SetLogSkipRate(((LogOptions)s).LogRate, ref Model.eeprom.LogSkipRate);
                    }
                    else if (string.Equals(e.PropertyName, "LogCondition"))
                    {
                        // Only two values are written: 0 for the Stationary condition and 255 for
                        // any other condition.
                        Model.eeprom.GpsMinimumSpeed = ((LogOptions)s).LogCondition == LogCondition.Stationary ?
                            (ushort)0 : (ushort)255;
                    }
                };
            return temp;
        }
        #endregion

        /// <summary>
        /// Gets the firmware version from the EEPROM version string.
        /// </summary>
        /// <returns>Firmware version number</returns>
        public override Version Version
        {
            get
            {
                // The version is parsed from the EEPROM string each time it is read, and
                // AlwaysCreateNewFile depends on it.
                return GetVersion(Model.eeprom.EepromVersionString);
            }
        }

        /// <summary>
        /// If data is invalid then just set unitday to sunday else extract day, date & time
        /// </summary>
        void ExtractNmeaTxtData()
        {
            // Any failure inside, such as a bad int.Parse, an impossible date or a field 8 without
            // a '*', lands in the catch below and resets all four TXT-derived values.
            try
            {
                if (Port.NmeaData != null)
                {
                    // The TXT sentence is only used when it has exactly nine fields: day name, day
                    // of month, month name, two-digit year, hour, minute, second, distance since
                    // power-up, and accumulative distance.
                    if (Port.NmeaData.TXT != null
                        && Port.NmeaData.TXT.Data != null
                        && Port.NmeaData.TXT.Data.Length == 9)
                    {
                        // Check all data is present
                        bool success = true;
                        // The loop body runs at most once, so it only tests whether any field is
                        // null or empty.
                        foreach (string s in Port.NmeaData.TXT.Data.Where(s => string.IsNullOrEmpty(s)))
                        {
                            success = false;
                            break;
                        }
                        if (success)
                        {
                            string converter = Port.NmeaData.TXT.Data[0];
                            // An unrecognised day abbreviation falls back to Sunday rather than
                            // failing.
                            switch (converter)
                            {
                                case "Sun":
                                    UnitDay = DaysOfWeek.Sunday;
                                    break;
                                case "Mon":
                                    UnitDay = DaysOfWeek.Monday;
                                    break;
                                case "Tue":
                                    UnitDay = DaysOfWeek.Tuesday;
                                    break;
                                case "Wed":
                                    UnitDay = DaysOfWeek.Wednesday;
                                    break;
                                case "Thu":
                                    UnitDay = DaysOfWeek.Thursday;
                                    break;
                                case "Fri":
                                    UnitDay = DaysOfWeek.Friday;
                                    break;
                                case "Sat":
                                    UnitDay = DaysOfWeek.Saturday;
                                    break;
                                default:
                                    UnitDay = DaysOfWeek.Sunday;
                                    break;
                            }

                            int month = 1;
                            // An unrecognised month name falls back to January rather than
                            // failing.
                            switch (Port.NmeaData.TXT.Data[2])
                            {
                                case "Jan":
                                    month = 1;
                                    break;
                                case "Feb":
                                    month = 2;
                                    break;
                                case "Mar":
                                    month = 3;
                                    break;
                                case "Apr":
                                    month = 4;
                                    break;
                                case "May":
                                    month = 5;
                                    break;
                                case "Jun":
                                    month = 6;
                                    break;
                                case "Jul":
                                    month = 7;
                                    break;
                                case "Aug":
                                    month = 8;
                                    break;
                                case "Sep":
                                    month = 9;
                                    break;
                                case "Oct":
                                    month = 10;
                                    break;
                                case "Nov":
                                    month = 11;
                                    break;
                                case "Dec":
                                    month = 12;
                                    break;
                                default:
                                    month = 1;
                                    break;
                            }
                            // The year field is offset by 2000, and the result is assembled from
                            // fields 3, 2, 1, 4, 5 and 6.
                            UnitDateTime = new DateTime(int.Parse(Port.NmeaData.TXT.Data[3]) + 2000, month,
                                                        int.Parse(Port.NmeaData.TXT.Data[1]),
                                                        int.Parse(Port.NmeaData.TXT.Data[4]),
                                                        int.Parse(Port.NmeaData.TXT.Data[5]),
                                                        int.Parse(Port.NmeaData.TXT.Data[6]));
                        }
                        else
                        {
                            // With any empty field the day and date are reset, but the distance
                            // fields below are still read.
                            UnitDay = DaysOfWeek.Sunday;
                            UnitDateTime = new DateTime();
                        }
                        // This is reached whether or not the date fields were valid.
                        DistanceSincePowerUp = Port.NmeaData.TXT.Data[7];
                        // Keeps the text before the checksum marker, so "123.4*5F" gives "123.4".
                        // With no '*', IndexOf returns -1, Substring throws, and the catch sets
                        // both distances to "0".
                        AccumulativeDistance = Port.NmeaData.TXT.Data[8].Substring(0, Port.NmeaData.TXT.Data[8].IndexOf('*'));
                    }

                    if (Port.NmeaData.RMC != null)
                    {
                        // The RMC speed is divided by the knots conversion constant to give km/h,
                        // and anything below the minimum GPS speed is forced to zero so that
                        // standing noise reads as stationary.
                        currentData.SpeedKilometresPerHour = Port.NmeaData.RMC.SpeedOverGroundKnots / SpeedConstants.KilometresPerHourToKnots;
                        if ((double)currentData.SpeedKilometresPerHour < SpeedConstants.MinimumGpsSpeedKilometresPerHour)
                        {
                            currentData.SpeedKilometresPerHour = 0;
                        }
                        currentData.LatitudeYMinutes = Port.NmeaData.RMC.LatitudeMinutes;
                        currentData.LongitudeXMinutes = Port.NmeaData.RMC.LongitudeMinutes;
                        currentData.UtcTime = Port.NmeaData.RMC.UtcFixTime;
                    }

                    if (null != Port.NmeaData.GSA)
                    {
                        // The satellite count is the number of PRNs listed in the GSA sentence,
                        // cast to a byte.
                        currentData.Satellites = (byte)Port.NmeaData.GSA.SatellitePrn.Count;
                    }
                    // CurrentData has no setter, so the change is raised here explicitly, through
                    // the UI-thread variant.
                    RaisePropertyChangedOnUi(() => CurrentData);
                }
            }
            catch (Exception)
            {
                // This path skips the RMC and GSA updates and the CurrentData notification for
                // this message.
                UnitDay = DaysOfWeek.Sunday;
                UnitDateTime = new DateTime();
                DistanceSincePowerUp = "0";
                AccumulativeDistance = "0";
            }
        }
        #region Commands

        public string AccumulativeDistance
        {
            get
            {
                return accumulativeDistance;
            }
            private set
            {
                accumulativeDistance = value;
                RaisePropertyChanged(() => AccumulativeDistance);
            }
        }

        public bool? AlwaysCreateNewFile
        {
            get
            {
                // CompareTo returns 1 only when Version is strictly later than 1.6; on older units
                // the property reads as null, meaning the setting does not apply.
                if (Version.CompareTo(new Version(1, 6)) == 1)
                {
                    // Any non-zero byte reads as true, although the setter only writes 255 or 0.
                    return Model.eeprom.AlwaysCreatenewFile != 0;
                }
                return null;
            }

            set
            {
                // Null or an older firmware version leaves the EEPROM unchanged and raises no
                // notification.
                if (value.HasValue
                    && Version.CompareTo(new Version(1, 6)) == 1)
                {
                    Model.eeprom.AlwaysCreatenewFile = (byte)(value.Value ?
                        255 : 0);
                    RaisePropertyChanged(() => AlwaysCreateNewFile);
                }
            }
        }

        /// <summary>
        /// Gets and sets the Bit Timing Setting for the CAN baud rate
        /// </summary>
        public BitTimingSetting BitTimingSetting
        {
            get
            {
                // Decoded from the two stored bit-timing registers for the RCLX33160 chip each
                // time it is read; numberOfSamples is overwritten as a side effect.
                return CanBaudRateCalculator.GetBaudRateKhz(CanChipType.RCLX33160, 48d, Model.eeprom.CanBtr0, Model.eeprom.CanBtr1, out numberOfSamples);
            }
            set
            {
                // Only the first two register bytes are stored.
                Model.eeprom.CanBtr0 = value.Btr[0];
                Model.eeprom.CanBtr1 = value.Btr[1];
                RaisePropertyChanged(() => BitTimingSetting);
                // VciBaudRate is derived from these registers, so it is raised here as well.
                RaisePropertyChanged(() => VciBaudRate);
            }
        }

        public VBoxData CurrentData
        {
            get
            {
                return currentData;
            }
        }

        public SetCanBaudRateViewModel CustomBaudRateViewModel
        {
            get
            {
                return customBaudRateViewModel;
            }
            set
            {
                // A non-null value is the open dialog; the close callback resets it to null.
                customBaudRateViewModel = value;
                RaisePropertyChanged(() => CustomBaudRateViewModel);
            }
        }
        public BitTimingSetting CustomBitTimingSetting
        {
            get { return customBitTimingSetting; }
            // No change notification is raised, because only VciBaudRate and VciBaudRateKHz read
            // this value.
            set { customBitTimingSetting = value; }
        }

        public string DistanceSincePowerUp
        {
            get
            {
                return distanceSincePowerUp;
            }
            private set
            {
                distanceSincePowerUp = value;
                RaisePropertyChanged(() => DistanceSincePowerUp);
            }
        }

        /// <summary>
        /// Gps Engine used within the VBox ViewModel for extracting satellite data.
        /// </summary>
        public override GpsEngine Gps
        {
            get
            {
                // Created on first access with GetGpsRevisionCallBack, and then reused.
                return gps ??
                       (gps = new GpsEngine(this, GetGpsRevisionCallBack, null));
            }
            set
            {
                gps = value;
                RaisePropertyChanged(() => Gps);
            }
        }

        /// <summary>
        /// Gets/Sets the LogOptions reference
        /// </summary>
        public LogOptions LogOptions
        {
            get
            {
                // Lazily built from the current EEPROM, so the first read after the model is
                // created picks up its stored log settings.
                if (null == logOptions)
                {
                    logOptions = CreateLogOptions(UnitType, Model.eeprom.LogSkipRate, Model.eeprom.GpsMinimumSpeed);
                }
                return logOptions;
            }
            set
            {
                if (logOptions != value)
                {
                    logOptions = value;
                }
                // Notification is raised even when the same instance is assigned again.
                RaisePropertyChanged(() => LogOptions);
            }
        }

        /// <summary>
        /// Gets the command to reset the total distance
        /// </summary>
        public ICommand ResetTotalDistance
        {
            // Created on first access; it can run only while the module is not busy and the port
            // is open.
            get { return resetTotalDistance ?? (resetTotalDistance = new MelmevoCommand(ExecuteResetTotalDistance, CanResetTotalDistance)); }
        }

        /// <summary>
        /// Gets and sets to custom baud rate command
        /// </summary>
        public ICommand SetCustomBaudRate
        {
            // Created on first access; it is enabled only while the baud rate is CUSTOM.
            get { return setCustomBaudRate ?? (setCustomBaudRate = new MelmevoCommand(ExecuteSetCustomBaudRate, CanExecuteSetCustomBaudRate)); }
            set { setCustomBaudRate = value; }
        }

        public DateTime UnitDateTime
        {
            get
            {
                return unitDateTime;
            }
            private set
            {
                unitDateTime = value;
                RaisePropertyChanged(() => UnitDateTime);
            }
        }

        public DaysOfWeek UnitDay
        {
            get { return unitDay; }
            private set
            {
                unitDay = value;
                RaisePropertyChanged(() => UnitDay);
            }
        }

        /// <summary>
        /// Gets and sets the unit time offset
        /// </summary>
        public double UnitTimeOffsetInHours
        {
            // Stored in seconds, so -5400 s reads as -1.5 hours.
            get { return Model.eeprom.LocalTimeZoneOffset / 3600d; }
            set
            {
                // The value is clamped to -12..+13 hours, then converted to seconds, so 5.5 is
                // stored as 19800 s (5.5 h).
                value = MelmevoModule.CheckValueInRange(-12d, 13d, value);
                // The int cast truncates toward zero, so any fraction of a second is dropped.
                Model.eeprom.LocalTimeZoneOffset = (int)(value * 3600);
            }
        }

        /// <summary>
        /// Gets and sets the Vci property
        /// </summary>
        public VbMicroVci Vci
        {
            get
            {
                return vci;
            }
            set
            {
                vci = value;
                RaisePropertyChanged(() => Vci);
            }
        }

        /// <summary>
        /// Gets and sets the VciBaudRate property
        /// </summary>
        public DefaultBaudRate VciBaudRate
        {
            get
            {
                // Not stored separately: it is recomputed from CanBtr0 and CanBtr1 on each read.
                return BitTimingSetting.GetBaudRate(CanChipType.RCLX33160);
            }
            set
            {
                // ApplyBaudRate yields the register setting for the chosen rate and may update
                // customBitTimingSetting through the ref. Assigning BitTimingSetting writes both
                // registers and raises both notifications.
                BitTimingSetting = VBoxCan.ApplyBaudRate(value, CanChipType.RCLX33160, ref customBitTimingSetting);
                RaisePropertyChanged(() => VciBaudRate);
            }
        }

        /// <summary>
        /// Gets the VCI Baud Rate as a double
        /// </summary>
        public double VciBaudRateKHz
        {
            get
            {
                // Default baud rate?
                if (VciBaudRate != DefaultBaudRate.CUSTOM)
                {
                    // For a standard rate the enum's integer value is returned directly.
                    return (int)VciBaudRate;
                }
                // Custom
                return customBitTimingSetting.BaudRateKHz;
            }
        }

        bool CanExecuteSetCustomBaudRate(object param)
        {
            // The custom-rate dialog is offered only once the registers decode to CUSTOM.
            return VciBaudRate == DefaultBaudRate.CUSTOM;
        }

        bool CanResetTotalDistance(object param)
        {
            return !IsBusy && Port.IsOpen;
        }

        void CustomBaudRateViewModel_OnClose(object sender, OnCloseEventArgs e)
        {
            // A null setting on close means nothing is applied; the dialog reference is cleared in
            // both cases.
            if (e.BitTimingSetting != null)
            {
                BitTimingSetting = e.BitTimingSetting;
            }
            CustomBaudRateViewModel = null;
        }

        /// <summary>
        /// Executes the command to reset the total distance.
        /// </summary>
        /// <param name="param">The parameter from the bound command</param>
        void ExecuteResetTotalDistance(object param)
        {
            // Runs on a background task so the port exchange does not block the UI; any failure is
            // reported from ResetAccumulativeDistance.
            Task.Factory.StartNew(() => ResetAccumulativeDistance());
        }

        void ExecuteSetCustomBaudRate(object param)
        {
            // The dialog starts from the current register setting, with the same chip type and 48d
            // value the BitTimingSetting getter uses, and reports back through
            // CustomBaudRateViewModel_OnClose.
            CustomBaudRateViewModel = new SetCanBaudRateViewModel(BitTimingSetting,
                                                          CanChipType.RCLX33160, 48d,
                                                          CustomBaudRateViewModel_OnClose);
        }

        void ResetAccumulativeDistance()
        {
            // A false return from the port raises an information message box through the
            // messenger, under the "SlidingMessageBoxMessage" token.
            if (!Port.ResetTotalDistance())
            {
                MessageBoxMessage mbMessage = new MessageBoxMessage(null);
                mbMessage.Buttons = MessageBoxButton.OK;
                mbMessage.DefaultResult = MessageBoxResult.OK;
                mbMessage.Title = BaseModulesResources.Information;
                mbMessage.Text = VBoxMicroResources.ProblemOccurredWhilstResettingDistance;

                Messenger.Default.Send(mbMessage, "SlidingMessageBoxMessage");
            }
        }
        #endregion

        // Copies every field of the changed channel into its InternalVci entry at ChannelIndex,
        // whatever property changed. Name, units, scale, offset, identifier, position, length and
        // DLC are written first, then the flags and status are rebuilt.
        void VciChannelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            VciChannel vciChannel = (VciChannel)sender;
            Model.eeprom.InternalVci[vciChannel.ChannelIndex].Name.Data = vciChannel.Name;
            Model.eeprom.InternalVci[vciChannel.ChannelIndex].Units.Data = vciChannel.Units;
            Model.eeprom.InternalVci[vciChannel.ChannelIndex].ScaleOffset.Scale = (float)vciChannel.Scale;
            Model.eeprom.InternalVci[vciChannel.ChannelIndex].ScaleOffset.Offset = (float)vciChannel.Offset;
            Model.eeprom.InternalVci[vciChannel.ChannelIndex].RequestIdentifier = (uint)vciChannel.Identifier;
            if (vciChannel.IsExtended)
            {
                // Extended identifiers are marked by setting bit 31 on top of the numeric
                // identifier.
                Model.eeprom.InternalVci[vciChannel.ChannelIndex].RequestIdentifier |= 0x80000000;
            }
            Model.eeprom.InternalVci[vciChannel.ChannelIndex].RequestPositionStart = vciChannel.StartBit;
            Model.eeprom.InternalVci[vciChannel.ChannelIndex].RequestLength = vciChannel.Length;
            Model.eeprom.InternalVci[vciChannel.ChannelIndex].DataLengthCode = vciChannel.DataLengthCode;
            // Rebuilt from zero on each change, so flags for options that were turned off do not
            // linger.
            byte requestDirection = 0;
            if (vciChannel.IsEncrypted)
            {
                // XOR
                requestDirection |= (byte)0x01;
            }
            if (vciChannel.ByteOrder == ByteOrder.Intel)  //Intel Format
            {
                // Intel channels store StartBit unchanged and set only the 0x80 flag.
                requestDirection |= (byte)0x80;
            }
            else //Motorola
            {
                //VBox Motorola format is right to left: B1, B2,...B7. Can address format is left to right: B7, B6,...B1
                //So to get CAN start position need to do conversion
                //1) Swap bytes
                byte byteIndex = (byte)(Model.eeprom.InternalVci[vciChannel.ChannelIndex].RequestPositionStart / 8);
                // Mirrors the byte number inside an eight-byte frame, then multiplies it by eight.
                // Example: StartBit 10 gives byte 1, mirrored to 6, shifted to 48, plus bit 2,
                // which stores 50.
                byteIndex = (byte)(7 - byteIndex);
                byteIndex = (byte)(byteIndex << 3);
                //2) Swap bit position
                byte bitIndex = (byte)(Model.eeprom.InternalVci[vciChannel.ChannelIndex].RequestPositionStart % 8);
                // This overwrites the value written from StartBit above, so the order of these two
                // writes matters.
                Model.eeprom.InternalVci[vciChannel.ChannelIndex].RequestPositionStart = (byte)(byteIndex + bitIndex);
            }
            // Each listed format adds one flag bit; any other format adds none.
            switch (vciChannel.DataFormat)
            {
                case DataFormat.Int:
                    requestDirection |= (byte)0x20;
                    break;
                case DataFormat.UInt:
                    requestDirection |= (byte)0x08;
                    break;
                case DataFormat.Float:
                    requestDirection |= (byte)0x40;
                    break;
                case DataFormat.Signed2sComplement:
                    requestDirection |= 0x10;
                    break;
            }
            // Holds the combined flags: encryption 0x01, Intel 0x80, and one format bit.
            Model.eeprom.InternalVci[vciChannel.ChannelIndex].RequestDirection = requestDirection;
            if (vciChannel.IsBeingLogged)
            {
                // Only bit 0 of Status marks the channel as logged; the other bits are preserved.
                Model.eeprom.InternalVci[vciChannel.ChannelIndex].Status |= 1;
            }
            else
            {
                // 65534 has every low 16 bits set except bit 0, so this clears only the logged
                // flag.
                Model.eeprom.InternalVci[vciChannel.ChannelIndex].Status &= 65534;
            }
        }
    }
}
