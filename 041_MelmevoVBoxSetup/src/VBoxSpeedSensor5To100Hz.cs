/*
 * Holds a GPS speed sensor's EEPROM image (_model) and exposes its settings as bindable
 * properties, many of which read and write fields of that structure directly and raise a change
 * notice. The CAN outputs, GPS engine and slip module are built lazily from the EEPROM and write
 * edits back into it through PropertyChanged handlers. GetGpsRevision queries the connected unit,
 * then fills the rate, DGPS and serial-mode choices in a fixed order because later steps read
 * values the earlier ones set. Settings are saved to and loaded from a tagged file that mixes text
 * lines with raw EEPROM bytes. Writing to the unit is blocked by pulse-duration rules and an NMEA
 * serial bandwidth check, and live position and speed from the port are copied into CurrentData.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using Microsoft.Win32;
using Melmevo.Comms.Serial;
using Melmevo.Core;
using Melmevo.Core.Win;
using Melmevo.DataSource;
using Melmevo.DataSource.Nmea;
using Melmevo.FileRoutines;
using Melmevo.Setup.ModulesContract;
using Melmevo.Utilities;
using Melmevo.VBox.Setup.Properties;
using Melmevo.WPF.Utilities;
using GalaSoft.MvvmLight.Messaging;
using VBoxCanResources = Melmevo.VBox.Setup.Properties.VBoxCan;

namespace Melmevo.VBox.Setup
{
    [MelmevoModule(UnitType = new short[] { 18858, 21418 })]
    public partial class VBoxSpeedSensor5To100Hz : SpeedSensorModule, IVBoxSerialOutput, ISupportsMultipleBaudRates, ICurrentUniversalLeapSeconds
    {
        // Live EEPROM image of the unit; most setting properties read and write fields of
        // _model.eeprom, so replacing this object (CreateModel, ReCreateModel) changes what every
        // such property returns.
        protected Model _model;
        // Snapshot taken by BeginEdit from the serialised EEPROM bytes and handed to the base
        // CancelEdit to restore; EndEdit replaces it with a model built from an empty byte array.
        protected Model _backupModel;

        // Flags of the NMEA sentences enabled for serial output; SetSelectedNmeaOutput rebuilds it
        // from the per-message rates in the EEPROM, and it also decides which fields the
        // constructor's NmeaData handler copies into CurrentData.
        NmeaMessages nmeaOutput;

        // Single instance returned by CurrentData; the port handlers overwrite its fields in place
        // and then raise CurrentData, so bindings see the same object with new values.
        private VBoxData currentData = new VBoxData();

        private const int MaximumSplitCount = 8;

        private ReadOnlyCollection<LogRate> availableGpsSpeeds;

        private ReadOnlyCollection<LogRate> availableNmeaSpeeds;

        private ReadOnlyCollection<SerialMode> availableSerialModes;

        // Cached serial mode; the setter also stores it in the low three bits of OptionsFlags, and
        // CheckNmeaOutputOk receives this field when the baud rate or NMEA selection changes.
        private SerialMode serialMode;

        // Highest main update rate the unit reports, set by SetAvailableSpeeds; it chooses the
        // 0x0306 CAN layout, whether CAN delay is offered and which Omnistar variant the DGPS bit
        // 0x80 maps to.
        private LogRate defaultGpsSpeed;

        private LogRate gpsSpeed;

        // One rate shared by every enabled NMEA sentence; SetSelectedNmeaOutput derives it from
        // the stored per-message rates through GetLogRate.
        private LogRate nmeaUpdateRateHz;

        private ReadOnlyCollection<SerialBaudRate> availableSerialBaudRates;

        private LapBeacon lapBeacon;

        private AnalogueDigitalIO digitalInput;

        private AnalogueDigitalIO digitalOutput;

        private AnalogueDigitalIO analogueOutput;

        private SlipModule slipModule;

        // Wires the unit-format and port notifications, creates the GPS reprogramming command and
        // then calls CreateProperties, in that order.
        [ImportingConstructor]
        public VBoxSpeedSensor5To100Hz([Import("ModuleSetup")]ModuleSetup moduleSetup)
            : base(moduleSetup, Assembly.GetExecutingAssembly())
        {
            // Lower bound used by CanExecuteWriteEepromSettingsToUnit for the lap beacon, digital
            // output and analogue output pulse widths.
            MinimumPulseDuration = 1000;

            // MinimumSpeed is converted into the user's speed units on every get, so a change of
            // units must re-raise it for bound controls to show the new figure.
            FormatOptions.Instance.Speed.PropertyChanged += (s, e) =>
            {
                if (e.PropertyName == "Units")
                {
                    RaisePropertyChanged("MinimumSpeed");
                }
            };

            // Copies live readings from the port into currentData; a VBoxData update replaces all
            // five fields at once, while NmeaData updates only the fields whose sentences are
            // enabled.
            moduleSetup.Port.PropertyChanged += (s, e) =>
            {
                if (e.PropertyName == "VBoxData")
                {
                    currentData.Satellites = Port.VBoxData.Satellites;
                    currentData.UtcTime = Port.VBoxData.UtcTime;
                    currentData.LatitudeYMinutes = Port.VBoxData.LatitudeYMinutes;
                    currentData.LongitudeXMinutes = Port.VBoxData.LongitudeXMinutes;
                    currentData.SpeedKilometresPerHour = Port.VBoxData.SpeedKilometresPerHour;

                    RaisePropertyChanged("CurrentData");
                }
                else if (e.PropertyName == "NmeaData")
                {
                    // The blocks run in the order VTG, GGA, ZDA, RMC, so when several are enabled
                    // the later one wins: with GGA and ZDA both on, time comes from ZDA, and with
                    // VTG and RMC both on, speed and position come from RMC.
                    if ((NmeaOutput & NmeaMessages.VTG) == NmeaMessages.VTG)
                    {
                        currentData.SpeedKilometresPerHour = Port.NmeaData.VTG.GroundSpeedKilometresPerHour;
                    }

                    if ((NmeaOutput & NmeaMessages.GGA) == NmeaMessages.GGA)
                    {
                        currentData.Satellites = Port.NmeaData.GGA.Satellites;
                        currentData.UtcTime = Port.NmeaData.GGA.UtcFixTime;
                        currentData.LatitudeYMinutes = Port.NmeaData.GGA.LatitudeMinutes;
                        currentData.LongitudeXMinutes = Port.NmeaData.GGA.LongitudeMinutes;
                    }

                    if ((NmeaOutput & NmeaMessages.ZDA) == NmeaMessages.ZDA)
                    {
                        currentData.UtcTime = Port.NmeaData.ZDA.Utctime;
                    }

                    if ((NmeaOutput & NmeaMessages.RMC) == NmeaMessages.RMC)
                    {
                        currentData.LatitudeYMinutes = Port.NmeaData.RMC.LatitudeMinutes;
                        currentData.LongitudeXMinutes = Port.NmeaData.RMC.LongitudeMinutes;
                        // RMC gives speed in knots, so it is divided by the km/h-to-knots factor
                        // to get km/h before the cast to the speed type.
                        currentData.SpeedKilometresPerHour = (SpeedKilometresPerHour)(Port.NmeaData.RMC.SpeedOverGroundKnots / SpeedConstants.KilometresPerHourToKnots);
                    }

                    RaisePropertyChanged("CurrentData");
                }
            };

            // The command is created before CreateProperties runs; its can-execute check keeps it
            // disabled while this module or its GPS engine is busy.
            EnterGpsRepromrammingMode = new Melmevo.Core.Win.MelmevoCommand(ExecuteEnterGpsRepromrammingMode, CanEnterGpsRepromrammingMode);
            CreateProperties();
        }

        public override Version Version
        {
            get
            {
                // Parsed from the version string stored in the EEPROM rather than asked of the
                // unit, so it follows whatever model is loaded, including one read from a settings
                // file.
                return GetVersion(_model.eeprom.EepromVersionString);
            }
        }

        // The format places a line break between the two resource strings: first the bandwidth
        // warning, then the advice on correcting it.
        private static readonly string SerialBandWidthErrorMessage = string.Format("{1}{0}{2}", Environment.NewLine, VBox05_100HzSpeedSensorResources.NmeaOutputExceedsSelectedBaudRate, VBox05_100HzSpeedSensorResources.FixNmeaOutputMessage);

        public int MinimumPulseDuration { get; private set; }

        // Only the first BeginEdit of a session takes a snapshot; repeated calls keep the existing
        // backup so CancelEdit restores the state from before the first change.
        public override void BeginEdit()
        {
            if (!IsEditing)
            {
                _backupModel = new Model(_model.eeprom.StructureToByteArray());
                IsEditing = true;
            }
        }

        public override void CancelEdit()
        {
            if (IsEditing)
            {
                // The base overload receives both models by reference so it can put the backup
                // back in place of the edited model.
                CancelEdit(ref _model, ref _backupModel);
            }
        }

        public override void EndEdit()
        {
            if (IsEditing)
            {
                // Drops the snapshot by replacing it with a model built from zero bytes; with
                // IsEditing false the next BeginEdit takes a fresh one.
                _backupModel = new Model(new byte[0]);
                IsEditing = false;
            }
        }

        // Builds the CAN configuration from the EEPROM and wires each output back to its
        // identifier field. Identifiers 1 to 5 go to the VBoxCan constructor and the others
        // through the outputs list; the handler indices below assume Output lists the five first
        // and then the list in the order added. Version and SubType decide which channels exist,
        // and the same tests guard the handler wiring so every Output index it touches is present.
        private VBoxCan CreateVBoxCan(bool supportsCanDelay)
        {
            // Null means the CAN delay option is not offered at all; it becomes true or false only
            // for version 1.6.0 or later with a default rate of LogRate100Hz and reported support,
            // and then reflects whether the stored CanDelay byte is non-zero.
            var isCanDelayEnabled = default(bool?);
            if (this.Version >= new Version(1, 6, 0) && this.defaultGpsSpeed == LogRate.LogRate100Hz && supportsCanDelay)
            {
                isCanDelayEnabled = this._model.eeprom.CanDelay != 0;
            }

            // Messages 0x0306 and 0x0307 exist for every version. The 0x0306 layout depends on
            // defaultGpsSpeed: at LogRate2000Hz it is 16 unused bits, a 16-bit lean angle and a
            // 32-bit turn radius, otherwise 32 unused bits and the radius, so both fill 64 bits.
            var outputs = new List<StandardCanOutputChannel>
            {
                new StandardCanOutputChannel(this.UnitType, this.Version, 0x0306, this._model.eeprom.CanOutputIdentifier6 & 0xBFFFFFFF, (this._model.eeprom.CanOutputIdentifier6 & 0x40000000) == 0x40000000, null, CanBusType.StandardCan, defaultGpsSpeed == LogRate.LogRate2000Hz ? new[] { new ChannelNameAndLength("Unused", 16, VBoxCanResources.Unused), new ChannelNameAndLength("Lean Angle (°)", 16, VBoxCanResources.LeanAngle), new ChannelNameAndLength("Radius of turn (m)", 32, VBoxCanResources.RadiusOfTurn) }
                                                                                                                                                                                                       :new[]{new ChannelNameAndLength("Unused", 32, VBoxCanResources.Unused), new ChannelNameAndLength("Radius of turn (m)", 32, VBoxCanResources.RadiusOfTurn)}),
                new StandardCanOutputChannel(this.UnitType, this.Version, 0x0307, this._model.eeprom.CanOutputIdentifier7 & 0xBFFFFFFF, (this._model.eeprom.CanOutputIdentifier7 & 0x40000000) == 0x40000000, null, CanBusType.StandardCan, new[] { new ChannelNameAndLength("Position – Latitude DD.DDDDDDD", 32, VBoxCanResources.LatitudeVB05_100SPS), new ChannelNameAndLength("Position – Longitude DD.DDDDDDD", 32, VBoxCanResources.LongitudeVB05_100SPS) }),
            };

            // Messages 0x0308 to 0x030A, carrying trigger distance, test speeds and lap timing,
            // are added only from version 1.0; older units get just seven outputs in all.
            if (this.Version >= new Version(1, 0))
            {
                outputs.Add(new StandardCanOutputChannel(this.UnitType, this.Version, 0x0308, this._model.eeprom.CanOutputIdentifier8 & 0xBFFFFFFF, (this._model.eeprom.CanOutputIdentifier8 & 0x40000000) == 0x40000000, null, CanBusType.StandardCan, new[] { new ChannelNameAndLength("Distance from Brake Trigger (corrected) (Meters)", 32, VBoxCanResources.Trigger_DistanceVB05_100SPS), new ChannelNameAndLength("Distance from start speed to end speed (Meters)", 32, VBoxCanResources.StartEndSpeedDistance) }));
                outputs.Add(new StandardCanOutputChannel(this.UnitType, this.Version, 0x0309, this._model.eeprom.CanOutputIdentifier9 & 0xBFFFFFFF, (this._model.eeprom.CanOutputIdentifier9 & 0x40000000) == 0x40000000, null, CanBusType.StandardCan, new[] { new ChannelNameAndLength("Speed at start of test (km/h)", 16, VBoxCanResources.StartSpeedVB05_100SPS), new ChannelNameAndLength("Speed at end of test (km/h)", 16, VBoxCanResources.EndSpeedVB05_100SPS), new ChannelNameAndLength("Decel test time (s)", 16, VBoxCanResources.DecelTestTimeVB05_100SPS), new ChannelNameAndLength("Unused", 16, VBoxCanResources.Unused) }));
                outputs.Add(new StandardCanOutputChannel(this.UnitType, this.Version, 0x030A, this._model.eeprom.CanOutputIdentifierA & 0xBFFFFFFF, (this._model.eeprom.CanOutputIdentifierA & 0x40000000) == 0x40000000, null, CanBusType.StandardCan, new[] { new ChannelNameAndLength("Lap time (s)", 16, VBoxCanResources.LapTimeVB05_100SPS), new ChannelNameAndLength("Split time (s)", 16, VBoxCanResources.SplitTimeVB05_100SPS), new ChannelNameAndLength("Status ", 16, VBoxCanResources.StatusVB05_100SPS), new ChannelNameAndLength("Unused", 16, VBoxCanResources.Unused) }));

                // The heading, slip, velocity and wheel-position messages 0x030B to 0x030D are
                // added only when SubType is 50, the same condition under which SlipModule is
                // built.
                if (this.SubType == 50)
                {
                    outputs.Add(new StandardCanOutputChannel(this.UnitType, this.Version, 0x030B, this._model.eeprom.CanOutputIdentifierB & 0xBFFFFFFF, (this._model.eeprom.CanOutputIdentifierB & 0x40000000) == 0x40000000, null, CanBusType.StandardCan, new[] { new ChannelNameAndLength("True Heading (°)", 16, VBoxCanResources.TrueHeadingVB05_100SPS), new ChannelNameAndLength("Slip Angle (°)", 16, VBoxCanResources.SlipAngleVB05_100SPS), new ChannelNameAndLength("Pitch Angle (°)", 16, VBoxCanResources.PitchAngleVB05_100SPS), new ChannelNameAndLength("Lateral Velocity (Knots)", 16, VBoxCanResources.LatVelVB05_100SPS) }));
                    outputs.Add(new StandardCanOutputChannel(this.UnitType, this.Version, 0x030C, this._model.eeprom.CanOutputIdentifierC & 0xBFFFFFFF, (this._model.eeprom.CanOutputIdentifierC & 0x40000000) == 0x40000000, null, CanBusType.StandardCan, new[] { new ChannelNameAndLength("Yaw Rate (°/s)", 16, VBoxCanResources.YawRateVB05_100SPS), new ChannelNameAndLength("Roll Angle (°)", 16, VBoxCanResources.RollAngleVB05_100SPS), new ChannelNameAndLength("Longitudinal Velocity (Knots)", 16, VBoxCanResources.LongVelVB05_100SPS), new ChannelNameAndLength("Center of Gravity", 16, VBoxCanResources.CofGVB05_100SPS) }));
                    outputs.Add(new StandardCanOutputChannel(this.UnitType, this.Version, 0x030D, this._model.eeprom.CanOutputIdentifierD & 0xBFFFFFFF, (this._model.eeprom.CanOutputIdentifierD & 0x40000000) == 0x40000000, null, CanBusType.StandardCan, new[] { new ChannelNameAndLength("Front Left", 16, VBoxCanResources.FrontLeftVB05_100SPS), new ChannelNameAndLength("Front Right", 16, VBoxCanResources.FrontRightVB05_100SPS), new ChannelNameAndLength("Rear Left", 16, VBoxCanResources.RearLeftVB05_100SPS), new ChannelNameAndLength("Rear Right", 16, VBoxCanResources.RearRightVB05_100SPS) }));
                }
            }
            
            // Each stored identifier carries a flag in bit 30: masking with 0xBFFFFFFF clears that
            // bit to give the identifier and the 0x40000000 test gives the flag, e.g. 0x40000123
            // yields identifier 0x123 with the flag true and 0x00000123 yields 0x123 with it
            // false. The new object is stored in the field as well as returned, so the handlers
            // below that read vBoxCan refer to it.
            this.vBoxCan = new VBoxCan(this, null, null, CanChipType.CAN_MCP2515, 48, this._model.eeprom.CanBtr0, this._model.eeprom.CanBtr1, NumberOfSamples.OneSample, new[] { CanTermination.Termination120Ohms }, (byte)this._model.eeprom.CanActiveTermination, isCanDelayEnabled, null, null, false, this._model.eeprom.CanOutputIdentifier1 & 0xBFFFFFFF, (this._model.eeprom.CanOutputIdentifier1 & 0x40000000) == 0x40000000, this._model.eeprom.CanOutputIdentifier2 & 0xBFFFFFFF, (this._model.eeprom.CanOutputIdentifier2 & 0x40000000) == 0x40000000, this._model.eeprom.CanOutputIdentifier3 & 0xBFFFFFFF, (this._model.eeprom.CanOutputIdentifier3 & 0x40000000) == 0x40000000, this._model.eeprom.CanOutputIdentifier4 & 0xBFFFFFFF, (this._model.eeprom.CanOutputIdentifier4 & 0x40000000) == 0x40000000, this._model.eeprom.CanOutputIdentifier5 & 0xBFFFFFFF, (this._model.eeprom.CanOutputIdentifier5 & 0x40000000) == 0x40000000, outputs.ToArray(), null, null);

            // Each handler writes an edited identifier and its bit-30 flag back into its own
            // EEPROM field; Output[0] to Output[4] map to identifiers 1 to 5 from the constructor,
            // and Output[5] and Output[6] to the list entries 0x0306 and 0x0307.
            this.vBoxCan.Output[0].PropertyChanged += (s, e) => StandardCanOutputChannel.PropertyHasChanged(s, e, ref this._model.eeprom.CanOutputIdentifier1, ref this._model.eeprom.CanOutputIdentifier1, 30);
            this.vBoxCan.Output[1].PropertyChanged += (s, e) => StandardCanOutputChannel.PropertyHasChanged(s, e, ref this._model.eeprom.CanOutputIdentifier2, ref this._model.eeprom.CanOutputIdentifier2, 30);
            this.vBoxCan.Output[2].PropertyChanged += (s, e) => StandardCanOutputChannel.PropertyHasChanged(s, e, ref this._model.eeprom.CanOutputIdentifier3, ref this._model.eeprom.CanOutputIdentifier3, 30);
            this.vBoxCan.Output[3].PropertyChanged += (s, e) => StandardCanOutputChannel.PropertyHasChanged(s, e, ref this._model.eeprom.CanOutputIdentifier4, ref this._model.eeprom.CanOutputIdentifier4, 30);
            this.vBoxCan.Output[4].PropertyChanged += (s, e) => StandardCanOutputChannel.PropertyHasChanged(s, e, ref this._model.eeprom.CanOutputIdentifier5, ref this._model.eeprom.CanOutputIdentifier5, 30);
            this.vBoxCan.Output[5].PropertyChanged += (s, e) => StandardCanOutputChannel.PropertyHasChanged(s, e, ref this._model.eeprom.CanOutputIdentifier6, ref this._model.eeprom.CanOutputIdentifier6, 30);
            this.vBoxCan.Output[6].PropertyChanged += (s, e) => StandardCanOutputChannel.PropertyHasChanged(s, e, ref this._model.eeprom.CanOutputIdentifier7, ref this._model.eeprom.CanOutputIdentifier7, 30);

            // Repeats the version and SubType tests used to build the list, so Output[7] and above
            // are touched only when those channels were added.
            if (this.Version >= new Version(1, 0))
            {
                this.vBoxCan.Output[7].PropertyChanged += (s, e) => StandardCanOutputChannel.PropertyHasChanged(s, e, ref this._model.eeprom.CanOutputIdentifier8, ref this._model.eeprom.CanOutputIdentifier8, 30);
                this.vBoxCan.Output[8].PropertyChanged += (s, e) => StandardCanOutputChannel.PropertyHasChanged(s, e, ref this._model.eeprom.CanOutputIdentifier9, ref this._model.eeprom.CanOutputIdentifier9, 30);
                this.vBoxCan.Output[9].PropertyChanged += (s, e) => StandardCanOutputChannel.PropertyHasChanged(s, e, ref this._model.eeprom.CanOutputIdentifierA, ref this._model.eeprom.CanOutputIdentifierA, 30);

                if (this.SubType == 50)
                {
                    this.vBoxCan.Output[10].PropertyChanged += (s, e) => StandardCanOutputChannel.PropertyHasChanged(s, e, ref this._model.eeprom.CanOutputIdentifierB, ref this._model.eeprom.CanOutputIdentifierB, 30);
                    this.vBoxCan.Output[11].PropertyChanged += (s, e) => StandardCanOutputChannel.PropertyHasChanged(s, e, ref this._model.eeprom.CanOutputIdentifierC, ref this._model.eeprom.CanOutputIdentifierC, 30);
                    this.vBoxCan.Output[12].PropertyChanged += (s, e) => StandardCanOutputChannel.PropertyHasChanged(s, e, ref this._model.eeprom.CanOutputIdentifierD, ref this._model.eeprom.CanOutputIdentifierD, 30);
                }
            }
            
            // Changes on the CAN object itself: CAN delay is stored as 255 or 0, active
            // termination as a short, and any other property is treated as a bit-timing change
            // that rewrites CanBtr0 and CanBtr1.
            this.vBoxCan.PropertyChanged += (s, e) =>
            {
                if (e.PropertyName == "IsCanDelayEnabled")
                {
                    _model.eeprom.CanDelay = vBoxCan.IsCanDelayEnabled ? (byte)255 : (byte)0;
                }
                else if (e.PropertyName == "ActiveTermination")
                {
                    _model.eeprom.CanActiveTermination = (short)vBoxCan.ActiveTermination;
                }
                else
                {
                    vBoxCan.PropertyHasChanged(ref _model.eeprom.CanBtr0, ref _model.eeprom.CanBtr1, e);
                }
            };
            
            return vBoxCan;
        }

        private VBoxCan vBoxCan;

        public override VBoxCan VBoxCan
        {
            get
            {
                // Built on first read; the CAN delay support flag comes from Javad.CheckOptions
                // with the "_PPS" option, counted as supported when the result is non-zero.
                if (this.vBoxCan == null)
                {
                    this.vBoxCan = this.CreateVBoxCan(Javad.CheckOptions(this, "_PPS") != 0U);
                }

                return this.vBoxCan;
            }

            set
            {
                // Stores the object as given without adding handlers; LoadConfigurationFile passes
                // one fresh from CreateVBoxCan, which already has them.
                vBoxCan = value;

                RaisePropertyChanged("VBoxCan");
            }
        }

        public ReadOnlyCollection<SerialBaudRate> AvailableSerialBaudRates
        {
            get
            {
                // Fixed list of six rates, fastest first, built on first read and reused
                // afterwards.
                if (availableSerialBaudRates == null)
                {
                    var baudRates = new List<SerialBaudRate>
                    {
                        SerialBaudRate.Baud115200,
                        SerialBaudRate.Baud57600,
                        SerialBaudRate.Baud38400,
                        SerialBaudRate.Baud19200,
                        SerialBaudRate.Baud9600,
                        SerialBaudRate.Baud4800
                    };

                    availableSerialBaudRates = new ReadOnlyCollection<SerialBaudRate>(baudRates);
                }

                return availableSerialBaudRates;
            }
        }

        public SerialBaudRate SerialBaudRate
        {
            get
            {
                return _model.eeprom.NmeaBaudRate;
            }
            set
            {
                // The baud rate is held only in the EEPROM; after storing it, the NMEA bandwidth
                // check reruns against the cached serial mode and NMEA rate.
                _model.eeprom.NmeaBaudRate = value;
                CheckNmeaOutputOk(nmeaOutput, nmeaUpdateRateHz, value, serialMode);
                RaisePropertyChanged("SerialBaudRate");
            }
        }

        public SerialMode SerialMode
        {
            get
            {
                return serialMode;
            }
            set
            {
                serialMode = value;
                // Clears bits 0 to 2 of OptionsFlags and ORs the mode in, leaving the other option
                // bits alone; e.g. flags 0x0D with mode value 2 become 0x08 | 2 = 0x0A. A mode
                // value must fit in those three bits or it spills into the other flags.
                _model.eeprom.OptionsFlags &= ~(int)0x0007;
                _model.eeprom.OptionsFlags |= (int)value;
                RaisePropertyChanged("SerialMode");

                // Log and Off force 115200 baud; the guard skips a needless set, and when the rate
                // does change, the SerialBaudRate setter's check sees a mode other than NMEA and
                // clears the bandwidth error flag.
                if (value == SerialMode.Log || value == SerialMode.Off)
                {
                    if (SerialBaudRate != SerialBaudRate.Baud115200)
                    {
                        SerialBaudRate = SerialBaudRate.Baud115200;
                    }
                }
                else
                {
                    // Other modes keep the stored baud rate and only recheck whether the enabled
                    // NMEA sentences fit into it.
                    CheckNmeaOutputOk(nmeaOutput, nmeaUpdateRateHz, _model.eeprom.NmeaBaudRate, serialMode);
                }
            }
        }

        public ReadOnlyCollection<SerialMode> AvailableSerialModes
        {
            get
            {
                return availableSerialModes;
            }
            set
            {
                availableSerialModes = value;
                RaisePropertyChanged("AvailableSerialModes");
            }
        }

        // Set by CheckNmeaOutputOk and read by CanExecuteWriteEepromSettingsToUnit, which refuses
        // to write while the NMEA output would exceed the baud rate.
        private bool IsSerialBandWidthError { get; set; }

        public NmeaMessages NmeaOutput
        {
            get
            {
                return nmeaOutput;
            }
            set
            {
                nmeaOutput = value;
                // Turning the flag set into per-message rates in the EEPROM also reruns the
                // bandwidth check.
                SetNmeaOutputs(nmeaOutput, nmeaUpdateRateHz, _model.eeprom.NmeaBaudRate, ref _model.eeprom.GpsUpdateRateHzNmea);
                RaisePropertyChanged("NmeaOutput");
            }
        }

        public LogRate NmeaUpdateRateHz
        {
            get
            {
                return nmeaUpdateRateHz;
            }
            set
            {
                nmeaUpdateRateHz = value;
                // Changing the rate rewrites the rate of every enabled sentence in the EEPROM,
                // since they all share this one value.
                SetNmeaOutputs(nmeaOutput, nmeaUpdateRateHz, _model.eeprom.NmeaBaudRate, ref _model.eeprom.GpsUpdateRateHzNmea);
                RaisePropertyChanged("NmeaUpdateRateHz");
            }
        }

        public override GpsEngine Gps
        {
            get
            {
                // Created on first read from the stored engine type; a stored value that is not a
                // defined Model.GpsEngineType is replaced by 7 before the switch.
                if (this.gps == null)
                {
                    switch ((Model.GpsEngineType)(Enum.IsDefined(typeof(Model.GpsEngineType), this._model.eeprom.GpsEngineType) ? (int)this._model.eeprom.GpsEngineType : 7))
                    {
                        // These four engine types get the same extra arguments; Sx2 gets its own
                        // set, and every other type, including Ublox and UBloxM9, is built without
                        // them.
                        case Model.GpsEngineType.Javad:
                        case Model.GpsEngineType.Oem1:
                        case Model.GpsEngineType.Oem1Dual:
                        case Model.GpsEngineType.B110:
                            this.gps = new GpsEngine(this, this.GetGpsRevisionCallBack, this._model.eeprom.SmiLevel, 4, 6, 10, 1);
                            break;
                        case Model.GpsEngineType.Sx2:
                            this.gps = new GpsEngine(this, this.GetGpsRevisionCallBack, this._model.eeprom.SmiLevel, 0.2f, 0.15f, 0, 100);
                            break;
                        default:
                            this.gps = new GpsEngine(this, this.GetGpsRevisionCallBack, null);
                            break;
                    }

                    // Every engine property change goes through PropertyHasChanged to keep
                    // SmiLevel in the EEPROM current; a DgpsMode change is also turned into the
                    // DgpsModeRequired code.
                    this.gps.PropertyChanged += (s, e) =>
                    {
                        this.gps.PropertyHasChanged(ref this._model.eeprom.SmiLevel, e);
                        if (e.PropertyName == "DgpsMode")
                        {
                            DgpsModeChanged();
                        }
                    };

                    // Raised only when the engine is first created inside the getter, so bindings
                    // refresh once the lazy object exists.
                    RaisePropertyChanged("Gps");
                }

                return this.gps;
            }

            set
            {
                this.gps = value;

                RaisePropertyChanged("Gps");
            }
        }

        public int? CurrentUniversalLeapSecond
        {
            get
            {
                return _model.eeprom.DeltaTimeDifferenceDueToLeapSeconds;
            }

            set
            {
                // A null value is written as 0, so the getter returns 0 afterwards rather than
                // null.
                _model.eeprom.DeltaTimeDifferenceDueToLeapSeconds = value.GetValueOrDefault();
                RaisePropertyChanged("CurrentUniversalLeapSecond");
            }
        }

        public LogRate GpsSpeed
        {
            get
            {
                return gpsSpeed;
            }
            set
            {
                // Converts the choice into the stored main update rate, e.g. LogRate100Hz stores
                // 100 and LogRate2000Hz stores 5, with SetGpsSpeed doing the reverse. A value
                // without a case, such as LogRate5000Hz, changes the field but leaves the stored
                // rate as it was.
                gpsSpeed = value;
                switch (value)
                {
                    case LogRate.LogRate100Hz:
                        this._model.eeprom.CurrentGpsUpdateRateHzMain = 100.0f;
                        break;
                    case LogRate.LogRate200Hz:
                        this._model.eeprom.CurrentGpsUpdateRateHzMain = 50.0f;
                        break;
                    case LogRate.LogRate400Hz:
                        this._model.eeprom.CurrentGpsUpdateRateHzMain = 25.0f;
                        break;
                    case LogRate.LogRate500Hz:
                        this._model.eeprom.CurrentGpsUpdateRateHzMain = 20.0f;
                        break;
                    case LogRate.LogRate1000Hz:
                        this._model.eeprom.CurrentGpsUpdateRateHzMain = 10.0f;
                        break;
                    case LogRate.LogRate2000Hz:
                        this._model.eeprom.CurrentGpsUpdateRateHzMain = 5.0f;
                        break;
                    case LogRate.LogRate10000Hz:
                        this._model.eeprom.CurrentGpsUpdateRateHzMain = 1.0f;
                        break;
                }

                RaisePropertyChanged("GpsSpeed");
            }
        }

        // Updated only by SetGpsSpeed after reading the unit, after a successful update or after a
        // file load, so it stays at the last applied rate while GpsSpeed is being edited.
        public LogRate CurrentGpsSpeed { get; private set; }

        public LogRate DefaultGpsSpeed
        {
            get
            {
                return defaultGpsSpeed;
            }
            set
            {
                defaultGpsSpeed = value;
                RaisePropertyChanged("DefaultGpsSpeed");
            }
        }

        public ReadOnlyCollection<LogRate> AvailableGpsSpeeds
        {
            get
            {
                return availableGpsSpeeds;
            }
            set
            {
                availableGpsSpeeds = value;
                RaisePropertyChanged("AvailableGpsSpeeds");
            }
        }

        public ReadOnlyCollection<LogRate> AvailableNmeaSpeeds
        {
            get
            {
                return availableNmeaSpeeds;
            }
            set
            {
                availableNmeaSpeeds = value;
                RaisePropertyChanged("AvailableNmeaSpeeds");
            }
        }

        public float MinimumSpeed
        {
            get
            {
                // The stored value is divided by the km/h-to-m/s factor so the converter receives
                // km/h, then shown in the user's units rounded to 2 decimals; the setter does the
                // inverse, converting to km/h and multiplying by the same factor.
                return (float)Maths.Round(
                    GpsUnitsConverter.SpeedKmhToUserUnits(
                        _model.eeprom.MinimumSpeed / SpeedConstants.KilometresPerHourToMetresPerSecond,
                        FormatOptions.Instance.Speed.Units),
                    2);
            }

            set
            {
                this._model.eeprom.MinimumSpeed = (float)(GpsUnitsConverter.SpeedUserUnitsToKmh(
                    value, FormatOptions.Instance.Speed.Units) * SpeedConstants.KilometresPerHourToMetresPerSecond);
                this.RaisePropertyChanged("MinimumSpeed");
            }
        }

        public LapBeacon LapBeacon
        {
            get
            {
                return lapBeacon;
            }
            set
            {
                lapBeacon = value;
                RaisePropertyChanged("LapBeacon");
            }
        }

        public AnalogueDigitalIO DigitalInput
        {
            get
            {
                return digitalInput;
            }
            set
            {
                digitalInput = value;
                RaisePropertyChanged("DigitalInput");
            }
        }

        public AnalogueDigitalIO DigitalOutput
        {
            get
            {
                return digitalOutput;
            }
            set
            {
                digitalOutput = value;
                RaisePropertyChanged("DigitalOutput");
            }
        }

        public AnalogueDigitalIO AnalogueOutput
        {
            get
            {
                return analogueOutput;
            }
            set
            {
                analogueOutput = value;
                RaisePropertyChanged("AnalogueOutput");
            }
        }

        public VBoxData CurrentData
        {
            get
            {
                return currentData;
            }
        }

        public bool AutoCorrectDistance
        {
            get
            {
                return _model.eeprom.CorrectedDistanceAuto != 0;
            }
            set
            {
                // Stored as 255 or 0; CorrectedDistanceStartSpeed is raised too so controls that
                // depend on this switch refresh.
                _model.eeprom.CorrectedDistanceAuto = value ? (byte)255 : (byte)0;
                RaisePropertyChanged("AutoCorrectDistance");
                RaisePropertyChanged("CorrectedDistanceStartSpeed");
            }
        }

        public float DecelTestStartSpeed
        {
            get
            {
                // Stored in km/h and shown in the user's speed units rounded to 1 decimal.
                return (float)Maths.Round(
                    GpsUnitsConverter.SpeedKmhToUserUnits(_model.eeprom.DecelTestStartSpeed,
                                                          FormatOptions.Instance.Speed.Units),
                    1);
            }
            set
            {
                this._model.eeprom.DecelTestStartSpeed =
                    (float)GpsUnitsConverter.SpeedUserUnitsToKmh(value, FormatOptions.Instance.Speed.Units);

                this.RaisePropertyChanged("DecelTestStartSpeed");

                // Queued on the UI dispatcher, so the ordering check runs after this setter has
                // returned. Start must be greater than end within 0.00001 km/h; if not, start is
                // raised by 1 user unit while it reads below 400, otherwise end is lowered by 1.
                // E.g. start 50 and end 50 give start 51, whose setter queues another check that
                // then passes.
                CheckValueDelegate asyncCheckDecelTestStartValue = () =>
                {
                    if (
                        Maths.Compare(this._model.eeprom.DecelTestStartSpeed, this._model.eeprom.DecelTestEndSpeed,
                                      0.00001) != ValueIs.Greater)
                    {
                        if (this.DecelTestStartSpeed < 400)
                        {
                            this.DecelTestStartSpeed++;
                        }
                        else
                        {
                            this.DecelTestEndSpeed--;
                        }
                    }
                };

                Application.Current.Dispatcher.BeginInvoke(asyncCheckDecelTestStartValue);
            }
        }

        public float DecelTestEndSpeed
        {
            get
            {
                return (float)Maths.Round(
                    GpsUnitsConverter.SpeedKmhToUserUnits(_model.eeprom.DecelTestEndSpeed,
                                                          FormatOptions.Instance.Speed.Units),
                    1);
            }
            set
            {
                this._model.eeprom.DecelTestEndSpeed =
                    (float)GpsUnitsConverter.SpeedUserUnitsToKmh(value, FormatOptions.Instance.Speed.Units);

                this.RaisePropertyChanged("DecelTestEndSpeed");

                // The same rule from the other side: end is lowered by 1 user unit while it reads
                // above 0, otherwise start is raised by 1; e.g. start 0 and end 0 give start 1,
                // because end cannot go below 0.
                CheckValueDelegate asyncCheckDecelTestStartValue = () =>
                {
                    if (
                        Maths.Compare(_model.eeprom.DecelTestStartSpeed, _model.eeprom.DecelTestEndSpeed,
                                      0.00001) != ValueIs.Greater)
                    {
                        if (this.DecelTestEndSpeed > 0)
                        {
                            this.DecelTestEndSpeed--;
                        }
                        else
                        {
                            this.DecelTestStartSpeed++;
                        }
                    }
                };

                Application.Current.Dispatcher.BeginInvoke(asyncCheckDecelTestStartValue);
            }
        }

        public float CorrectedDistanceStartSpeed
        {
            get
            {
                return (float)Maths.Round(
                    GpsUnitsConverter.SpeedKmhToUserUnits(_model.eeprom.CorrectedDistanceNominatedSpeed,
                                                          FormatOptions.Instance.Speed.Units),
                    1);
            }
            set
            {
                // Stored in km/h whatever AutoCorrectDistance holds; that switch only causes this
                // property to be re-raised.
                this._model.eeprom.CorrectedDistanceNominatedSpeed =
                    (float)GpsUnitsConverter.SpeedUserUnitsToKmh(value, FormatOptions.Instance.Speed.Units);
                this.RaisePropertyChanged("CorrectedDistanceStartSpeed");
            }
        }

        public ICommand EnterGpsRepromrammingMode { get; private set; }

        public SlipModule SlipModule
        {
            get
            {
                // Only SubType 50 has slip settings; for any other SubType this returns null and
                // nothing is built.
                if (this.SubType != 50)
                {
                    return null;
                }

                // Built on first read from the stored values, each Point holding the longitudinal
                // offset as X and the lateral offset as Y; LoadConfigurationFile sets the property
                // to null so the next read rebuilds it from the loaded EEPROM.
                if (this.slipModule == null)
                {
                    this.slipModule = new SlipModule(
                            this._model.eeprom.SlipModuleEnabled != 0,
                            this._model.eeprom.RollModeEnabled != 0,
                            this._model.eeprom.DualAntennaSeparation,
                            new Point(this._model.eeprom.DualAntennaCoGLongitudinalOffset, this._model.eeprom.DualAntennaCoGLateralOffset),
                            new Point(this._model.eeprom.DualAntennaFrontLeftLongitudinalOffset, this._model.eeprom.DualAntennaFrontLeftLateralOffset),
                            new Point(this._model.eeprom.DualAntennaFrontRightLongitudinalOffset, this._model.eeprom.DualAntennaFrontRightLateralOffset),
                            new Point(this._model.eeprom.DualAntennaRearLeftLongitudinalOffset, this._model.eeprom.DualAntennaRearLeftLateralOffset),
                            new Point(this._model.eeprom.DualAntennaRearRightLongitudinalOffset, this._model.eeprom.DualAntennaRearRightLateralOffset));

                    // Any change on the slip module rewrites all of its fields, not only the one
                    // that changed: the dual-antenna switch as 65535 or 0, roll mode as 255 or 0,
                    // and every distance converted from the user's distance units to metres.
                    this.slipModule.PropertyHasChanged += (s, e) =>
                        {
                            this._model.eeprom.SlipModuleEnabled = this.slipModule.IsDualAntennaModeEnabled ? 65535 : 0;

                            this._model.eeprom.RollModeEnabled = this.slipModule.IsRollModeEnabled ? (byte)255 : (byte)0;

                            this._model.eeprom.DualAntennaSeparation =
                                       (float)GpsUnitsConverter.DistanceUserUnitsToMetres(
                                            this.slipModule.AntennaSeparation,
                                            FormatOptions.Instance.Distance.Units);

                            this._model.eeprom.DualAntennaCoGLongitudinalOffset =
                                (float)GpsUnitsConverter.DistanceUserUnitsToMetres(
                                                                this.slipModule.CentreOfGravityOffset.X,
                                                                FormatOptions.Instance.Distance.Units);

                            this._model.eeprom.DualAntennaCoGLateralOffset =
                                (float)GpsUnitsConverter.DistanceUserUnitsToMetres(
                                                                this.slipModule.CentreOfGravityOffset.Y,
                                                                FormatOptions.Instance.Distance.Units);

                            this._model.eeprom.DualAntennaFrontLeftLongitudinalOffset =
                                (float)GpsUnitsConverter.DistanceUserUnitsToMetres(
                                                                this.slipModule.FrontLeftOffset.X,
                                                                FormatOptions.Instance.Distance.Units);

                            this._model.eeprom.DualAntennaFrontLeftLateralOffset =
                                (float)GpsUnitsConverter.DistanceUserUnitsToMetres(
                                                                this.slipModule.FrontLeftOffset.Y,
                                                                FormatOptions.Instance.Distance.Units);

                            this._model.eeprom.DualAntennaFrontRightLongitudinalOffset =
                                (float)GpsUnitsConverter.DistanceUserUnitsToMetres(
                                                                this.slipModule.FrontRightOffset.X,
                                                                FormatOptions.Instance.Distance.Units);

                            this._model.eeprom.DualAntennaFrontRightLateralOffset =
                                (float)GpsUnitsConverter.DistanceUserUnitsToMetres(
                                                                this.slipModule.FrontRightOffset.Y,
                                                                FormatOptions.Instance.Distance.Units);

                            this._model.eeprom.DualAntennaRearLeftLongitudinalOffset =
                                (float)GpsUnitsConverter.DistanceUserUnitsToMetres(
                                                                this.slipModule.RearLeftOffset.X,
                                                                FormatOptions.Instance.Distance.Units);

                            this._model.eeprom.DualAntennaRearLeftLateralOffset =
                                (float)GpsUnitsConverter.DistanceUserUnitsToMetres(
                                                                this.slipModule.RearLeftOffset.Y,
                                                                FormatOptions.Instance.Distance.Units);

                            this._model.eeprom.DualAntennaRearRightLongitudinalOffset =
                                (float)GpsUnitsConverter.DistanceUserUnitsToMetres(
                                                                this.slipModule.RearRightOffset.X,
                                                                FormatOptions.Instance.Distance.Units);

                            this._model.eeprom.DualAntennaRearRightLateralOffset =
                                (float)GpsUnitsConverter.DistanceUserUnitsToMetres(
                                                                this.slipModule.RearRightOffset.Y,
                                                                FormatOptions.Instance.Distance.Units);
                        };
                }

                return this.slipModule;
            }

            private set
            {
                slipModule = value;
                RaisePropertyChanged("SlipModule");
            }
        }

        public uint? ElevationMask
        {
            get
            {
                // Only SubType 50 or 3 exposes an elevation mask; for any other SubType the getter
                // returns null.
                if (SubType == 50 || SubType == 3)
                {
                    return _model.eeprom.ElevationMask;
                }

                return null;
            }

            set
            {
                // Assigning null leaves the stored mask unchanged and raises no notice.
                if (value != null)
                {
                    _model.eeprom.ElevationMask = (uint)value;
                    RaisePropertyChanged("ElevationMask");
                }
            }
        }

        public bool SupportsNmeaSerialOutput { get; private set; }

        private string SettingsFileFilter
        {
            get
            {
                // Joins the configuration-file filter and the all-files filter with the '|'
                // separator that file dialogs expect between filter entries.
                StringBuilder filter = new StringBuilder();
                filter.Append(VBox05_100HzSpeedSensorResources.SpeedSensorConfigurationFileFilter);
                filter.Append('|');
                filter.Append(FileRoutines.Resources.AllFilesFilter);
                return filter.ToString();
            }
        }

        public SerialBaudRate NewBaudRate
        {
            get
            {
                // With serial output Off the rate is reported as 115200, the same value
                // GetEepromDataAsByteList stores in that case.
                if (SerialMode != SerialMode.Off)
                {
                    return SerialBaudRate;
                }

                return SerialBaudRate.Baud115200;
            }
        }

        // Reads the engine type from the unit, then fills the lists that depend on it. The order
        // matters: SetAvailableSpeeds sets DefaultGpsSpeed, which the DGPS code below reads to
        // choose the Omnistar variant for bit 0x80, and the NMEA and serial-mode steps come last.
        public override GpsEngineType GetGpsRevision(out string gpsRevision)
        {
            // If the unit's reply gives no engine type, the type stored in the EEPROM is mapped to
            // the engine enum instead; an undefined stored value leaves None.
            GpsEngineType engineType = GpsEngine.GetRevision(this, out gpsRevision);

            if (engineType == GpsEngineType.None && Enum.IsDefined(typeof(Model.GpsEngineType), this._model.eeprom.GpsEngineType))
            {
                switch (this._model.eeprom.GpsEngineType)
                {
                    case Model.GpsEngineType.Javad:
                        engineType = GpsEngineType.Javad;
                        break;
                    case Model.GpsEngineType.Sx2:
                        engineType = GpsEngineType.SiRfStarIII;
                        break;
                    case Model.GpsEngineType.Ublox:
                        engineType = GpsEngineType.NEO_M8T;
                        break;
                    case Model.GpsEngineType.Oem1:
                        engineType = GpsEngineType.Oem1;
                        break;
                    case Model.GpsEngineType.Oem1Dual:
                        engineType = GpsEngineType.Oem1Dual;
                        break;
                    case Model.GpsEngineType.B110:
                        engineType = GpsEngineType.B110;
                        break;
                    case Model.GpsEngineType.UBloxM9:
                        engineType = GpsEngineType.UBloxM9;
                        break;
                }
            }

            // For these engine families the firmware version is asked of the receiver and appended
            // on a new line after the revision text.
            if (engineType == GpsEngineType.Javad || engineType == GpsEngineType.Oem1 || engineType == GpsEngineType.Oem1Dual || engineType == GpsEngineType.B110 || engineType == GpsEngineType.B251)
            {
                var revisionString = Javad.ExtractGpsResponse(this.Gps.SendGPSMessage(this.Port, "%Firmware%print,/par/rcv/ver/main", this.UnitType, this.FirmwareRevision, this.Gps.EngineType, false, GpsEngineNumber.GPS_ENGINE_NUMBER_6));

                if (revisionString.StartsWith("RE"))
                {
                    // "%Firmware%" is 10 characters, so this index points just past the marker;
                    // e.g. the reply "RE%Firmware%abc" has the marker at 2, giving 12, and "abc"
                    // is appended. A reply not starting with RE leaves gpsRevision unchanged.
                    var startOfRevisionStringIndex = revisionString.IndexOf("%Firmware%") + 10;
                    gpsRevision = string.Format("{0}{1}{2}", gpsRevision, Environment.NewLine, revisionString.Remove(0, startOfRevisionStringIndex).Trim());
                }
            }
            
            SetGpsSpeed();
            SetAvailableSpeeds(engineType, gpsRevision);

            // RTCM is always offered; each further mode is added when its bit is set in the byte
            // the unit returns, e.g. 0x06 adds Omnistar and SBAS.
            var availableDgpsModes = new List<DgpsMode> { DgpsMode.RTCM };

            byte availableModes = this.Port.RequestDgpsModes();

            if ((availableModes & 0x02) == 0x02)
            {
                availableDgpsModes.Add(DgpsMode.Omnistar);
            }

            if ((availableModes & 0x04) == 0x04)
            {
                availableDgpsModes.Add(DgpsMode.SBAS);
            }

            if ((availableModes & 0x08) == 0x08)
            {
                availableDgpsModes.Add(DgpsMode.Omnistar_9_6k);
            }

            if ((availableModes & 0x10) == 0x10)
            {
                availableDgpsModes.Add(DgpsMode.Omnistar_1200);
            }

            // Bit 0x80 stands for one of two modes: OmniStar_10Hz when the default rate is
            // LogRate100Hz, Omnistar_1200HP otherwise.
            if ((availableModes & 0x80) == 0x80)
            {
                if (DefaultGpsSpeed == LogRate.LogRate100Hz)
                {
                    availableDgpsModes.Add(DgpsMode.OmniStar_10Hz);
                }
                else
                {
                    availableDgpsModes.Add(DgpsMode.Omnistar_1200HP);
                }
            }

            // Turns the stored DgpsModeRequired code back into a mode with the same bit mapping;
            // any other code, including the 0x01 that DgpsModeChanged writes for RTCM, selects
            // RTCM.
            var selectedMode = DgpsMode.RTCM;
            switch (_model.eeprom.DgpsModeRequired)
            {
                case 0x02:
                    selectedMode = DgpsMode.Omnistar;
                    break;
                case 0x04:
                    selectedMode = DgpsMode.SBAS;
                    break;
                case 0x08:
                    selectedMode = DgpsMode.Omnistar_9_6k;
                    break;
                case 0x10:
                    selectedMode = DgpsMode.Omnistar_1200;
                    break;
                case 0x80:
                    if (DefaultGpsSpeed == LogRate.LogRate100Hz)
                    {
                        selectedMode = DgpsMode.OmniStar_10Hz;
                    }
                    else
                    {
                        selectedMode = DgpsMode.Omnistar_1200HP;
                    }

                    break;
                 default:
                    selectedMode = DgpsMode.RTCM;
                    break;
            }

            gps.Dgps = new Dgps(availableDgpsModes.ToArray(), selectedMode);

            // The NMEA selection is rebuilt only now that the engine type is known, because GST
            // and ZDA are skipped for UBloxM9; SetAvailableSerialModes then reassigns SerialMode,
            // which may reset the baud rate and reruns the bandwidth check.
            SetSelectedNmeaOutput();
            SetAvailableSerialModes(engineType, _model.eeprom.OptionsFlags);

            return engineType;
        }

        public void RestartComms(ComPort port)
        {
            // Delegates to the shared restart routine with its flag set to true.
            this.RestartSerialComms(port, true);
        }

        public override List<byte> GetEepromDataAsByteList()
        {
            // With serial output Off the baud rate is forced to 115200 in the live model before
            // serialising, so bytes from this method carry that value whenever the mode is Off.
            if (SerialMode == SerialMode.Off)
            {
                _model.eeprom.NmeaBaudRate = SerialBaudRate.Baud115200;
            }

            return _model.eeprom.StructureToByteArray().ToList();
        }

        // Overwrites three regions of the outgoing bytes with what the unit holds: 65 bytes from
        // offset 1, 4 from offset 180 and 20 from offset 4076. Only as many bytes as the unit
        // returns are copied, so a short reply leaves the rest of a region as supplied; the last
        // region reaches index 4095, so data needs 4096 bytes when all 20 come back.
        protected override void SetEepromSpecialCode(List<byte> data, bool unlockRequired)
        {
            // Throws when data is shorter than the EEPROM structure; longer data is accepted.
            if (data.Count < GetEepromSize())
            {
                throw new ArgumentException("SetEepromSpecialCode length of data does not match EEPROM structure");
            }

            var temp = Port.DownloadFromUnit_StandardProtocol(1, 65, true, unlockRequired);
            for (int i = 0; i < temp.Count; i++)
            {
                data[1 + i] = temp[i];
            }

            temp = Port.DownloadFromUnit_StandardProtocol(180, 4, true, unlockRequired);
            for (int i = 0; i < temp.Count; i++)
            {
                data[180 + i] = temp[i];
            }

            temp = Port.DownloadFromUnit_StandardProtocol(4076, 20, true, unlockRequired);
            for (int i = 0; i < temp.Count; i++)
            {
                data[4076 + i] = temp[i];
            }
        }

        protected override int GetEepromSize()
        {
            // Size in bytes of the EEPROM structure as marshalled, used as the minimum length
            // SetEepromSpecialCode accepts.
            return Marshal.SizeOf(_model.eeprom);
        }

        public override void ReCreateModel(IEnumerable<byte> data)
        {
            // Replaces the live model without touching the stored copy of the original EEPROM,
            // unlike CreateModel.
            _model = new Model(data.ToArray());
        }

        protected override void CreateModel(byte[] data)
        {
            // Also records the given bytes as the original EEPROM; LoadConfigurationFile saves and
            // restores that copy around its call so loading a file leaves it unchanged.
            _model = new Model(data);
            CreateCopyOfOriginalEeprom(data);
        }

        protected override void OnUpdateSuccess(string message = "", Tuple<string, Action<RcfFileEventArgs>> onRcfSaveComplete = null, bool checkKalmanFilterInitialised = false)
        {
            // Refreshes the descriptions of the three I/O objects and reads the applied GPS rate
            // back into CurrentGpsSpeed before the base class reports success.
            analogueOutput.UpdateDescription();
            digitalOutput.UpdateDescription();
            digitalInput.UpdateDescription();
            SetGpsSpeed();
            base.OnUpdateSuccess(message, onRcfSaveComplete, checkKalmanFilterInitialised);
        }

        // Separates a new error from earlier ones with a line break, so the tooltip lists one
        // error per line with no leading blank line.
        private void AddError(StringBuilder sb, string error)
        {
            if (sb.Length > 0)
            {
                sb.AppendLine();
            }

            sb.Append(error);
        }

        protected override void ExecuteLoadSettings(object param)
        {
            OpenFileDialog openDialog = new OpenFileDialog();
            openDialog.Filter = SettingsFileFilter;

            // ShowDialog returns a nullable bool whose Value is true only when a file was chosen;
            // the file is then read on a worker task, so this call returns at once while
            // LoadConfigurationFile holds IsBusy.
            if (openDialog.ShowDialog().Value)
            {
                Task.Factory.StartNew(() => LoadConfigurationFile(openDialog.FileName));
            }
        }

        // Decides whether writing to the unit is allowed and builds WriteToUnitToolTip from every
        // problem found, one per line; the result is false when the base check or any local rule
        // fails.
        protected override bool CanExecuteWriteEepromSettingsToUnit(object param)
        {
            bool errors = false;

            StringBuilder sb = new StringBuilder();
            // IsCheckingCanExecute is set around the first base call only if it was not already
            // set, so a caller that set it finds it still set afterwards.
            bool initialState = IsCheckingCanExecute;

            if (!initialState)
            {
                IsCheckingCanExecute = true;
            }

            if (!base.CanExecuteWriteEepromSettingsToUnit(param))
            {
                // The base check's own tooltip text is carried into the combined message before
                // this method replaces WriteToUnitToolTip.
                AddError(sb, WriteToUnitToolTip);
                errors = true;
            }

            if (!initialState)
            {
                IsCheckingCanExecute = false;
            }

            if (IsSerialBandWidthError)
            {
                AddError(sb, SerialBandWidthErrorMessage);
                errors = true;
            }

            // Pulse-width rules against MinimumPulseDuration (1000): the lap beacon must reach it;
            // the digital output must reach the lap beacon width, else 1000; the analogue output
            // must reach the digital output, then the lap beacon, then 1000. Only the first
            // failing rule per output is reported; e.g. lap beacon 1200 and digital output 1100
            // report only the digital output's lap-beacon error.
            if (this.LapBeacon != null && this.LapBeacon.CanPulseWidth < MinimumPulseDuration)
            {
                errors = true;
                AddError(sb, VBox05_100HzSpeedSensorResources.LapBeaconPulseDurationError);
            }

            if (DigitalOutput != null)
            {
                if (this.LapBeacon != null && DigitalOutput.PulseDuration < this.LapBeacon.CanPulseWidth)
                {
                    errors = true;
                    AddError(sb, VBox05_100HzSpeedSensorResources.DigitalOutputLapBeaconPulseDurationError);
                }
                else if (DigitalOutput.PulseDuration < MinimumPulseDuration)
                {
                    errors = true;
                    AddError(sb, VBox05_100HzSpeedSensorResources.DigitalOutputPulseDurationError);
                }
            }

            if (AnalogueOutput != null)
            {
                if (DigitalOutput != null && AnalogueOutput.PulseDuration < DigitalOutput.PulseDuration)
                {
                    errors = true;
                    AddError(sb, VBox05_100HzSpeedSensorResources.AnalogueOutputDigitalOutputPulseDurationError);
                }
                else if (this.LapBeacon != null && AnalogueOutput.PulseDuration < this.LapBeacon.CanPulseWidth)
                {
                    errors = true;
                    AddError(sb, VBox05_100HzSpeedSensorResources.AnalogueOutputLapBeaconPulseDurationError);
                }
                else if (AnalogueOutput.PulseDuration < MinimumPulseDuration)
                {
                    errors = true;
                    AddError(sb, VBox05_100HzSpeedSensorResources.AnalogueOutputPulseDurationError);
                }
            }

            // Rewritten on every check, so the tooltip becomes empty once all rules pass.
            WriteToUnitToolTip = sb.ToString();

            // The base check runs a second time here, outside the IsCheckingCanExecute window set
            // above.
            return base.CanExecuteWriteEepromSettingsToUnit(param) && !errors;
        }

        protected override void ExecuteSaveSettings(object param)
        {
            // Writes the tagged file LoadConfigurationFile reads back: each tag and value is an
            // ASCII line ending in the platform line break, and the raw EEPROM bytes follow the
            // <EEPROM> line, with their count recorded under <DATA SIZE>.
            var msgBox = new SaveFileDialog();
            msgBox.Filter = VBox05_100HzSpeedSensorResources.SpeedSensorConfigurationFileFilter;
            msgBox.AddExtension = true;

            if (msgBox.ShowDialog().Value)
            {
                IsBusy = true;

                using (FileStream temp = new FileStream(msgBox.FileName, FileMode.Create))
                {
                    using (BinaryWriter writer = new BinaryWriter(temp, Encoding.GetEncoding(1252)))
                    {
                        ASCIIEncoding encoding = new ASCIIEncoding();

                        // Taken through GetEepromDataAsByteList, so an Off serial mode is saved
                        // with 115200 baud.
                        var eeprom = GetEepromDataAsByteList();

                        writer.Write(encoding.GetBytes("<CFG VERSION>" + Environment.NewLine));
                        // This version string parses as 1.1.3, not the 1.0.2 the loader treats
                        // specially, so on loading the size comes from <DATA SIZE>.
                        writer.Write(encoding.GetBytes("1.1.0003" + Environment.NewLine));
                        writer.Write(encoding.GetBytes("</CFG VERSION>" + Environment.NewLine));
                        writer.Write(encoding.GetBytes("<DATA SIZE>" + Environment.NewLine));
                        writer.Write(encoding.GetBytes(eeprom.Count.ToString() + Environment.NewLine));
                        writer.Write(encoding.GetBytes("</DATA SIZE>" + Environment.NewLine));
                        writer.Write(encoding.GetBytes("<EEPROM>" + Environment.NewLine));
                        writer.Write(eeprom.ToArray());
                        // BinaryWriter.Write(string) writes a length-prefixed string, so a length
                        // byte comes before this line break; the loader stops once the EEPROM
                        // block is applied and never reads this tail.
                        writer.Write(Environment.NewLine);
                        writer.Write(encoding.GetBytes("</EEPROM>" + Environment.NewLine));
                    }
                }

                // IsBusy covers only the file write; OnSettingsSaved then reports success with the
                // chosen path.
                IsBusy = false;

                this.OnSettingsSaved(new Tuple<bool, string>(true, msgBox.FileName));
            }
        }

        private bool CanEnterGpsRepromrammingMode(object param)
        {
            // Disabled while this module or its GPS engine is busy; reading Gps here creates the
            // engine if it does not exist yet.
            return !(IsBusy || this.Gps.IsBusy);
        }

        private void ExecuteEnterGpsRepromrammingMode(object param)
        {
            Port.UpdateGPSFirmware_StandardProtocol();
        }

        // Reads one character at a time until the text ends with CR LF and returns it without the
        // terminator. If the stream ends first, the partial text is dropped and an empty string
        // returned, which the caller treats as the end of the file once nothing is left to peek.
        private string ReadLine(BinaryReader reader)
        {
            var enter = new ASCIIEncoding().GetString(new byte[] { 0x0d, 0x0a });
            string temp = string.Empty;
            var equal = false;
            while (reader.PeekChar() != -1 && !equal)
            {
                temp += reader.ReadChar();
                if (temp.EndsWith(enter))
                {
                    equal = true;
                }
            }

            if (!equal)
            {
                return string.Empty;
            }

            // The first CR LF is the terminator itself, because reading stops as soon as one
            // appears.
            return temp.Remove(temp.IndexOf(enter));
        }

        // Parses a file written by ExecuteSaveSettings line by line until the <EEPROM> block is
        // applied or reading fails; any exception inside the loop, such as a bad version or size
        // line, ends the load quietly with nothing further applied. Runs on a worker task with
        // IsBusy held true.
        private void LoadConfigurationFile(string filename)
        {
            this.IsBusy = true;

            using (FileStream fs = new FileStream(filename, FileMode.Open))
            {
                using (BinaryReader streamReader = new BinaryReader(fs, Encoding.GetEncoding(1252)))
                {
                    string read = string.Empty;

                    int eepromSize = 0;

                    var readFinish = false;
                    while (!readFinish)
                    {
                        try
                        {
                            read = ReadLine(streamReader);

                            // End of data is an empty line with nothing left to read; empty lines
                            // mid-file fall through the switch and are skipped.
                            if (string.IsNullOrEmpty(read) && streamReader.PeekChar() == -1)
                            {
                                readFinish = true;
                            }

                            switch (read)
                            {
                                case "<CFG VERSION>":
                                    read = ReadLine(streamReader);
                                    // Only a version equal to 1.0.2 sets the size to 400; other
                                    // versions rely on a later <DATA SIZE> line, and a line that
                                    // is not a valid version throws and ends the load.
                                    if (!(string.IsNullOrEmpty(read) || new Version(read).CompareTo(new Version(1, 0, 2)) != 0))
                                    { 
                                        eepromSize = 400; 
                                    }
                                    break;

                                case "<DATA SIZE>":
                                    eepromSize = int.Parse(ReadLine(streamReader));
                                    break;

                                case "<EEPROM>":
                                    // Without a known size the tag is ignored and reading goes on
                                    // line by line.
                                    if (eepromSize != 0)
                                    {
                                        var loadedEeprom = streamReader.ReadBytes(eepromSize);
                                        var currentEepromAsByteList = GetEepromDataAsByteList();
                                        // The loaded bytes are laid over the current EEPROM from
                                        // offset 0, so a shorter file keeps the current values in
                                        // the remaining bytes; a file longer than the current
                                        // structure is not copied, and the model is rebuilt from
                                        // the current bytes.
                                        if (loadedEeprom.Length <= currentEepromAsByteList.Count)
                                        {
                                            for (int i = 0; i < loadedEeprom.Length; i++)
                                            {
                                                currentEepromAsByteList[i] = loadedEeprom[i];
                                            }
                                        }

                                        // CreateModel would record the loaded bytes as the
                                        // original EEPROM, so the existing original is taken first
                                        // and put back afterwards.
                                        var currentEeprom = GetOriginalEeprom();
                                        CreateModel(currentEepromAsByteList.ToArray());
                                        SetOriginalEeprom(currentEeprom);
                                        // Rebuilds the CAN object from the new bytes, keeping the
                                        // current delay-support flag; this reads the vBoxCan
                                        // field, so the VBoxCan property must have been read
                                        // before a file is loaded.
                                        this.VBoxCan = this.CreateVBoxCan(this.vBoxCan.SupportsCanDelay);

                                        // Clearing the cached slip module makes the next
                                        // SlipModule read rebuild it from the loaded values.
                                        this.SlipModule = null;

                                        // The stored SmiLevel is matched against the engine's low
                                        // and high dynamics levels to pick the optimisation; any
                                        // other value shows as Standard.
                                        if (this._model.eeprom.SmiLevel == this.Gps.LowDynamics)
                                        {
                                            this.Gps.Optimisation = GpsOptimisation.Low;
                                        }

                                        else if (this._model.eeprom.SmiLevel == this.Gps.HighDynamics)
                                        {
                                            this.Gps.Optimisation = GpsOptimisation.High;
                                        }

                                        else
                                        {
                                            this.Gps.Optimisation = GpsOptimisation.Standard;
                                        }

                                        SetGpsSpeed();

                                        SetSelectedNmeaOutput();

                                        // OptionsFlags is tested as a whole, so it becomes the
                                        // serial mode only when the entire value is a defined
                                        // SerialMode, and otherwise Off is used; the setter then
                                        // rewrites the mode bits and may force 115200 baud.
                                        SerialMode = Enum.IsDefined(typeof(SerialMode), _model.eeprom.OptionsFlags) ? (SerialMode)_model.eeprom.OptionsFlags : SerialMode.Off;

                                        var selectedMode = DgpsMode.RTCM;
                                        switch (_model.eeprom.DgpsModeRequired)
                                        {
                                            case 0x02:
                                                selectedMode = DgpsMode.Omnistar;
                                                break;
                                            case 0x04:
                                                selectedMode = DgpsMode.SBAS;
                                                break;
                                            case 0x08:
                                                selectedMode = DgpsMode.Omnistar_9_6k;
                                                break;
                                            case 0x10:
                                                selectedMode = DgpsMode.Omnistar_1200;
                                                break;
                                            case 0x80:
                                                if (DefaultGpsSpeed == LogRate.LogRate100Hz)
                                                {
                                                    selectedMode = DgpsMode.OmniStar_10Hz;
                                                }
                                                else
                                                {
                                                    selectedMode = DgpsMode.Omnistar_1200HP;
                                                }

                                                break;
                                            default:
                                                selectedMode = DgpsMode.RTCM;
                                                break;
                                        }

                                        // A stored mode that the unit does not offer falls back to
                                        // RTCM.
                                        this.Gps.Dgps.Mode = this.Gps.Dgps.AvailableModes.Contains(selectedMode) ? selectedMode : DgpsMode.RTCM;

                                        // Every property is re-raised and CreateProperties runs
                                        // again, as in the constructor, now that the model has
                                        // been replaced.
                                        RaiseAllPropertiesChanged();
                                        CreateProperties();
                                        readFinish = true;
                                    }
                                    break;
                            }
                        }
                        catch
                        {
                            // Any failure ends the loop; the using blocks close the file and
                            // IsBusy is reset below.
                            readFinish = true;
                        }
                    }
                }
            }

            this.IsBusy = false;
        }

        // Stores the chosen DGPS mode as its bit code; Omnistar_10Hz and Omnistar_1200HP both
        // store 0x80, and reading tells them apart again from DefaultGpsSpeed. RTCM and any other
        // mode store 0x01.
        private void DgpsModeChanged()
        {
            switch (this.Gps.Dgps.Mode)
            {
                case DgpsMode.Omnistar:
                    _model.eeprom.DgpsModeRequired = 0x02;
                    break;
                case DgpsMode.SBAS:
                    _model.eeprom.DgpsModeRequired = 0x04;
                    break;
                case DgpsMode.Omnistar_9_6k:
                    _model.eeprom.DgpsModeRequired = 0x08;
                    break;
                case DgpsMode.OmniStar_10Hz:
                case DgpsMode.Omnistar_1200HP:
                    _model.eeprom.DgpsModeRequired = 0x80;
                    break;
                case DgpsMode.Omnistar_1200:
                    _model.eeprom.DgpsModeRequired = 0x10;
                    break;
                default:
                    _model.eeprom.DgpsModeRequired = 0x01;
                    break;
            }
        }

        // Maps the stored main update rate back to a LogRate; e.g. 20 gives LogRate500Hz, and any
        // value other than 100, 50, 25, 20, 10 or 5, including 1, gives LogRate10000Hz. Assigning
        // GpsSpeed writes the matching rate back, so e.g. a stored 2 becomes 1, and
        // CurrentGpsSpeed then takes the same value.
        private void SetGpsSpeed()
        {
            if (Maths.Compare(_model.eeprom.CurrentGpsUpdateRateHzMain, 100.0f, 0.00001) == ValueIs.Equal)
            {
                GpsSpeed = LogRate.LogRate100Hz;
            }
            else if (Maths.Compare((double)_model.eeprom.CurrentGpsUpdateRateHzMain, 50.0, 1e-11) == ValueIs.Equal)
            {
                GpsSpeed = LogRate.LogRate200Hz;
            }
            else if (Maths.Compare((double)_model.eeprom.CurrentGpsUpdateRateHzMain, 25.0, 1e-11) == ValueIs.Equal)
            {
                GpsSpeed = LogRate.LogRate400Hz;
            }
            else if (Maths.Compare((double)_model.eeprom.CurrentGpsUpdateRateHzMain, 20.0, 1e-11) == ValueIs.Equal)
            {
                GpsSpeed = LogRate.LogRate500Hz;
            }
            else if (Maths.Compare((double)_model.eeprom.CurrentGpsUpdateRateHzMain, 10.0, 1e-11) == ValueIs.Equal)
            {
                GpsSpeed = LogRate.LogRate1000Hz;
            }
            else if (Maths.Compare((double)_model.eeprom.CurrentGpsUpdateRateHzMain, 5.0, 1e-11) == ValueIs.Equal)
            {
                GpsSpeed = LogRate.LogRate2000Hz;
            }
            else
            {
                GpsSpeed = LogRate.LogRate10000Hz;
            }

            this.CurrentGpsSpeed = this.GpsSpeed;

            this.RaisePropertyChanged("CurrentGpsSpeed");
        }

        // Asks the unit for its highest main and NMEA update rates and turns each into the list of
        // rates that may be chosen; the main maximum also becomes DefaultGpsSpeed.
        private void SetAvailableSpeeds(GpsEngineType engineType, string gpsRevision)
        {
            int mainLogRate;
            int nmeaLogRate;

            this.Port.RequestMaximumUpdateRates(out mainLogRate, out nmeaLogRate);

            DefaultGpsSpeed = GetLogRate(mainLogRate);

            // Both lists come from the same helper, so the NMEA choices are capped by the unit's
            // NMEA maximum whatever main rate is chosen.
            AvailableGpsSpeeds = new ReadOnlyCollection<LogRate>(GetAvailableLogRates(GetLogRate(mainLogRate)));
            AvailableNmeaSpeeds = new ReadOnlyCollection<LogRate>(GetAvailableLogRates(GetLogRate(nmeaLogRate)));
        }

        // Returns the selectable rates for a given maximum, fastest first and always ending with
        // LogRate10000Hz. E.g. a maximum of LogRate400Hz gives LogRate400Hz, LogRate2000Hz and
        // LogRate10000Hz, while a maximum with no case, such as LogRate5000Hz, gives only
        // LogRate10000Hz.
        private IList<LogRate> GetAvailableLogRates(LogRate maximumLogRate)
        {
            var availableLogRates = new List<LogRate> { LogRate.LogRate10000Hz };

            switch (maximumLogRate)
            {
                case LogRate.LogRate100Hz:
                        availableLogRates = new List<LogRate> { LogRate.LogRate100Hz, LogRate.LogRate200Hz, LogRate.LogRate500Hz, LogRate.LogRate1000Hz, LogRate.LogRate2000Hz, LogRate.LogRate10000Hz };
                        break;

                case LogRate.LogRate200Hz:
                        availableLogRates = new List<LogRate> { LogRate.LogRate200Hz, LogRate.LogRate500Hz, LogRate.LogRate1000Hz, LogRate.LogRate2000Hz, LogRate.LogRate10000Hz };
                        break;

                case LogRate.LogRate400Hz:
                        availableLogRates = new List<LogRate> { LogRate.LogRate400Hz, LogRate.LogRate2000Hz, LogRate.LogRate10000Hz };
                        break;

                case LogRate.LogRate500Hz:
                        availableLogRates = new List<LogRate> { LogRate.LogRate500Hz, LogRate.LogRate1000Hz, LogRate.LogRate2000Hz, LogRate.LogRate10000Hz };
                        break;

                case LogRate.LogRate1000Hz:
                        availableLogRates = new List<LogRate> { LogRate.LogRate1000Hz, LogRate.LogRate2000Hz, LogRate.LogRate10000Hz };
                        break;

                case LogRate.LogRate2000Hz:
                        availableLogRates = new List<LogRate> { LogRate.LogRate2000Hz, LogRate.LogRate10000Hz };
                        break;
            }

            return availableLogRates;
        }

        // Turns an update-rate number into a LogRate: 100 gives LogRate100Hz, 50 LogRate200Hz, 25
        // LogRate400Hz, 20 LogRate500Hz, 10 LogRate1000Hz, 5 LogRate2000Hz and 2 LogRate5000Hz;
        // any other value, including 0 and 1, gives LogRate10000Hz.
        private LogRate GetLogRate(float logRate)
        {
            var availableLogRate = LogRate.LogRate10000Hz;

            if (Maths.Compare(2.0, logRate, 1e-11) == ValueIs.Equal)
            {
                availableLogRate = LogRate.LogRate5000Hz;
            }
            else if (Maths.Compare(5.0, logRate, 1e-11) == ValueIs.Equal)
            {
                availableLogRate = LogRate.LogRate2000Hz;
            }
            else if (Maths.Compare(10.0, logRate, 1e-11) == ValueIs.Equal)
            {
                availableLogRate = LogRate.LogRate1000Hz;
            }
            else if (Maths.Compare(20.0, logRate, 1e-11) == ValueIs.Equal)
            {
                availableLogRate = LogRate.LogRate500Hz;
            }
            else if (Maths.Compare(25.0, logRate, 1e-11) == ValueIs.Equal)
            {
                availableLogRate = LogRate.LogRate400Hz;
            }
            else if (Maths.Compare(50.0, logRate, 1e-11) == ValueIs.Equal)
            {
                availableLogRate = LogRate.LogRate200Hz;
            }
            else if (Maths.Compare(100.0, logRate, 1e-11) == ValueIs.Equal)
            {
                availableLogRate = LogRate.LogRate100Hz;
            }

            return availableLogRate;
        }

        // Rebuilds the NMEA flag set from the stored per-message rates, where a non-zero rate
        // enables a sentence. The shared rate comes from the last enabled sentence in the order
        // checked, which equals the others when SetNmeaOutputs wrote them; with none enabled it
        // stays 0 and maps to LogRate10000Hz.
        private void SetSelectedNmeaOutput()
        {
            float slowestOuput = 0.0f;

            nmeaOutput = NmeaMessages.None;
            if (_model.eeprom.GpsUpdateRateHzNmea.Gga != 0.0f)
            {
                nmeaOutput |= NmeaMessages.GGA;
                slowestOuput = _model.eeprom.GpsUpdateRateHzNmea.Gga;
            }

            if (_model.eeprom.GpsUpdateRateHzNmea.Gll != 0.0f)
            {
                nmeaOutput |= NmeaMessages.GLL;
                slowestOuput = _model.eeprom.GpsUpdateRateHzNmea.Gll;
            }

            if (_model.eeprom.GpsUpdateRateHzNmea.Gsa != 0.0f)
            {
                nmeaOutput |= NmeaMessages.GSA;
                slowestOuput = _model.eeprom.GpsUpdateRateHzNmea.Gsa;
            }

            if (_model.eeprom.GpsUpdateRateHzNmea.Gsv != 0.0f)
            {
                nmeaOutput |= NmeaMessages.GSV;
                slowestOuput = _model.eeprom.GpsUpdateRateHzNmea.Gsv;
            }

            if (_model.eeprom.GpsUpdateRateHzNmea.Rmc != 0.0f)
            {
                nmeaOutput |= NmeaMessages.RMC;
                slowestOuput = _model.eeprom.GpsUpdateRateHzNmea.Rmc;
            }

            if (_model.eeprom.GpsUpdateRateHzNmea.Vtg != 0.0f)
            {
                nmeaOutput |= NmeaMessages.VTG;
                slowestOuput = _model.eeprom.GpsUpdateRateHzNmea.Vtg;
            }

            // GST and ZDA are read back only when the engine is not UBloxM9, so with that engine
            // they stay out of the flag set even when rates are stored for them.
            if (this.Gps == null || this.Gps.EngineType != GpsEngineType.UBloxM9)
            {
                if (_model.eeprom.GpsUpdateRateHzNmea.Gst != 0.0f)
                {
                    nmeaOutput |= NmeaMessages.GST;
                    slowestOuput = _model.eeprom.GpsUpdateRateHzNmea.Gst;
                }

                if (_model.eeprom.GpsUpdateRateHzNmea.Zda != 0.0f)
                {
                    nmeaOutput |= NmeaMessages.ZDA;
                    slowestOuput = _model.eeprom.GpsUpdateRateHzNmea.Zda;
                }
            }

            // Assigns the fields rather than the properties, so no EEPROM rewrite or bandwidth
            // check happens here.
            nmeaUpdateRateHz = GetLogRate(slowestOuput);
        }

        // Writes one rate into each NMEA message field, the chosen rate for enabled sentences and
        // 0 for the rest, then rechecks bandwidth. LogRate1000Hz stores 10, LogRate2000Hz 5,
        // LogRate400Hz 25 and LogRate500Hz 20; any other rate stores 1.
        private void SetNmeaOutputs(NmeaMessages nmeaOutput, LogRate newSerialRateHz, SerialBaudRate nmeaBaudRate, ref Model.NmeaMessageSpeedsDefinition nmeaMessages)
        {
            var speed = 1.0f;

            switch (newSerialRateHz)
            {
                case LogRate.LogRate1000Hz:
                    speed = 10.0f;
                    break;
                case LogRate.LogRate2000Hz:
                    speed = 5.0f;
                    break;
                case LogRate.LogRate400Hz:
                    speed = 25.0f;
                    break;
                case LogRate.LogRate500Hz:
                    speed = 20.0f;
                    break;

                default:
                    speed = 1.0f;
                    break;
            }

            nmeaMessages.Gga = (nmeaOutput & NmeaMessages.GGA) == NmeaMessages.GGA ? speed : 0.0f;
            nmeaMessages.Gll = (nmeaOutput & NmeaMessages.GLL) == NmeaMessages.GLL ? speed : 0.0f;
            nmeaMessages.Gsa = (nmeaOutput & NmeaMessages.GSA) == NmeaMessages.GSA ? speed : 0.0f;
            nmeaMessages.Gst = (nmeaOutput & NmeaMessages.GST) == NmeaMessages.GST ? speed : 0.0f;
            nmeaMessages.Gsv = (nmeaOutput & NmeaMessages.GSV) == NmeaMessages.GSV ? speed : 0.0f;
            nmeaMessages.Rmc = (nmeaOutput & NmeaMessages.RMC) == NmeaMessages.RMC ? speed : 0.0f;
            nmeaMessages.Vtg = (nmeaOutput & NmeaMessages.VTG) == NmeaMessages.VTG ? speed : 0.0f;
            nmeaMessages.Zda = (nmeaOutput & NmeaMessages.ZDA) == NmeaMessages.ZDA ? speed : 0.0f;

            CheckNmeaOutputOk(nmeaOutput, newSerialRateHz, nmeaBaudRate, serialMode);
        }

        // In NMEA mode, flags an error when the enabled sentences' length times their rate per
        // second exceeds the baud rate divided by 11 in integer arithmetic. E.g. sentences
        // totalling 300 at LogRate1000Hz (10 per second) give 3000, which fits 38400 (limit 3490)
        // but not 19200 (limit 1745). In any other mode the flag is cleared.
        private void CheckNmeaOutputOk(NmeaMessages nmeaOutput, LogRate newSerialRateHz, SerialBaudRate nmeaBaudRate, SerialMode serialMode)
        {
            IsSerialBandWidthError = false;
            if (serialMode == SerialMode.NMEA)
            {
                double period = 1.0;
                switch (newSerialRateHz)
                {
                    case LogRate.LogRate100Hz:
                        period = 100.0;
                        break;
                    case LogRate.LogRate200Hz:
                        period = 50.0;
                        break;
                    case LogRate.LogRate400Hz:
                        period = 25.0;
                        break;
                    case LogRate.LogRate500Hz:
                        period = 20.0;
                        break;
                    case LogRate.LogRate1000Hz:
                        period = 10.0;
                        break;
                    case LogRate.LogRate2000Hz:
                        period = 5.0;
                        break;
                    case LogRate.LogRate5000Hz:
                        period = 2.0;
                        break;
                    case LogRate.LogRate10000Hz:
                        period = 1.0;
                        break;
                    case LogRate.LogRate20000Hz:
                        period = 0.5;
                        break;
                }

                if ((int)(NmeaData.GetMessageLength(nmeaOutput) * period) > (int)nmeaBaudRate / 11)
                {
                    IsSerialBandWidthError = true;
                    // Besides setting the flag, a sliding information message is sent through the
                    // MVVM Light messenger.
                    Messenger.Default.Send<InformationMessage>(new InformationMessage(SerialBandWidthErrorMessage, VBox05_100HzSpeedSensorResources.Information), "SlidingInformationMessage");
                }
            }

            // Command states are refreshed on the UI dispatcher after every check, so the write
            // command re-evaluates its can-execute against the new flag.
            Application.Current.Dispatcher.BeginInvoke(
                new Action(() =>
            {
                CommandHelper.RefreshCommands();
            }));
        }

        // Offers Off and Log always and NMEA unless the engine is NEO_M8T or UBloxM9 on SubType
        // 49. SerialMode is then set from the stored flags through its setter, so the baud-rate
        // reset and bandwidth check follow.
        private void SetAvailableSerialModes(GpsEngineType engine, int options)
        {
            var serialModes = new List<SerialMode> { SerialMode.Off, SerialMode.Log };

            if ((engine != GpsEngineType.NEO_M8T && engine != GpsEngineType.UBloxM9) || this.SubType != 49)
            {
                serialModes.Add(SerialMode.NMEA);

                SupportsNmeaSerialOutput = true;
            }
            else
            {
                SupportsNmeaSerialOutput = false;
            }

            AvailableSerialModes = new ReadOnlyCollection<SerialMode>(serialModes);

            SerialMode = Enum.IsDefined(typeof(SerialMode), _model.eeprom.OptionsFlags) ? (SerialMode)_model.eeprom.OptionsFlags : SerialMode.Off;

            RaisePropertyChanged("SupportsNmeaSerialOutput");
        }

        // These handlers pass each changed property name to the lap beacon, output or input
        // object, which writes the value into the matching part of the EEPROM by reference.
        private void LapBeacon_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            this.LapBeacon.PropertyHasChanged(ref this._model.eeprom, e.PropertyName);
        }

        private void analogueOutput_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            analogueOutput.PropertyHasChanged(e.PropertyName, ref _model.eeprom.AnalogueOutput);
        }

        private void DigitalOutput_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            DigitalOutput.PropertyHasChanged(e.PropertyName, ref _model.eeprom.DigitalOutput);
        }

        private void DigitalInput_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            DigitalInput.PropertyHasChanged(e.PropertyName, ref _model.eeprom.DigitalInput.Mode);
        }

        // Parameterless delegate type for the deferred speed checks; Dispatcher.BeginInvoke takes
        // a Delegate, and a lambda needs a concrete delegate type to convert to.
        private delegate void CheckValueDelegate();
    }
}
