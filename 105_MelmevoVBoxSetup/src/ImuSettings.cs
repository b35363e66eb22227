/*
 * Holds the IMU part of a setup model: lever-arm offsets, mounting orientation, mode flags, two
 * CAN-received wheel-speed input channels, and the CAN output channels that publish IMU and
 * wheel-speed data. The constructor unpacks raw values into editable objects, decoding identifier
 * flag bits, byte order, start bits and data formats, and hooks each object's change event. Edits
 * then pass through RaiseNewPropertyChangedEvent, which notifies local binding listeners and
 * forwards a name and a raw value to the callback given at construction. That value is often a
 * re-encoded identifier word or an orientation integer. GetCanSignals reads the current flags and
 * output channels to build fixed signal definitions for in-use outputs.
 */
using Melmevo.Core;
using Melmevo.Core.Win;
using Melmevo.DataSource;
using Melmevo.FileRoutines.Win;
using Melmevo.Setup.ModulesBase;
using Melmevo.Utilities;
using static Melmevo.VBox.Setup.Model;
using Melmevo.VBox.Setup.Properties;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;

namespace Melmevo.VBox.Setup
{
    public partial class ImuSettings : BasePropertyChanged, IWheelSpeedInput
    {
        /// <summary>
        /// Always two slots. The constructor fills slot 0 and slot 1 through ref calls to
        /// CreateWheelSpeedInputs, so the array must exist before those calls.
        /// </summary>
        private CanModuleChannel[] wheelSpeedInputs = new CanModuleChannel[2];

        /// <summary>
        /// Raw stored flag; the public property also requires IMU integration to be enabled.
        /// </summary>
        private bool isWheelSpeedInputEnabled;

        private ImuLeverArmOffsets antennaToImuOffset;
        private ImuLeverArmOffsets antennaToReferenceOffset;
        private ImuLeverArmOffsets antennaToWheelSpeedOffset;

        /// <summary>
        /// Stays null when the constructor receives fewer than two output identifiers.
        /// </summary>
        private ObservableCollection<StandardCanOutputChannel> canOutput;

        private bool isAdasModeEnabled;

        private bool isImuInternal;

        private bool isImuIntegrationEnabled;

        /// <summary>
        /// Raw stored flag; IsRoofMountEnabled reports it only when the IMU is not internal.
        /// </summary>
        private bool isRoofMountEnabled;

        /// <summary>
        /// Holds the single channel built by CreateWheelSpeedOutput; it is exposed only while
        /// wheel-speed input is effectively enabled.
        /// </summary>
        private ObservableCollection<StandardCanOutputChannel> wheelSpeedOutput;

        /// <summary>
        /// The two selectors constrain each other: each one offers the sides perpendicular to the
        /// other's selection, kept in step by the handlers set in SetInitialOrientation.
        /// </summary>
        private ImuOrientation sideFacingDown;
        private ImuOrientation sideFacingForward;

        /// <summary>
        /// Copies the three offset objects rather than keeping the caller's, so edits made here
        /// reach the caller only through the callback. A null canOutputIdentifier throws at its
        /// Length check.
        /// </summary>
        internal ImuSettings(SpeedSensorModule vbox, bool isImuIntegrationEnabled, bool isAdasModeEnabled,
            bool isInternal, bool isWheelSpeedInputEnabled, ImuLeverArmOffsets antennaToWheelOffset, bool isRoofMountEnabled, ImuLeverArmOffsets antennaToImuOffset,
            ImuLeverArmOffsets antennaToReferenceOffset, int downwardFacingOrientation, int forwardFacingOrientation,
            uint[] canOutputIdentifier, uint wheelSpeedOutputIdentifier, VCIUnit_t wheelSpeed1, VCIUnit_t wheelSpeed2,
            Action<string, object> propertyHasChanged)
        {
            // Enablement comes from CanClearWheelSpeedInput, so the command acts only on a
            // VciChannel argument that differs from the cleared defaults.
            ClearWheelSpeedInput = new Melmevo.Core.Win.MelmevoCommand(ExecuteClearWheelSpeedInput, CanClearWheelSpeedInput);
            this.isImuIntegrationEnabled = isImuIntegrationEnabled;
            this.isAdasModeEnabled = isAdasModeEnabled;
            isImuInternal = isInternal;
            SetInitialOrientation(downwardFacingOrientation, forwardFacingOrientation);
            this.isWheelSpeedInputEnabled = isWheelSpeedInputEnabled;
            this.antennaToWheelSpeedOffset = new ImuLeverArmOffsets(antennaToWheelOffset);
            // Any edit inside the copied offset forwards the whole offset object under the
            // property name, so the callback receives the object rather than the changed
            // coordinate.
            this.antennaToWheelSpeedOffset.PropertyChanged += (s, e) => RaiseNewPropertyChangedEvent("AntennaToWheelSpeedOffset", antennaToWheelSpeedOffset);
            this.isRoofMountEnabled = isRoofMountEnabled;
            this.antennaToImuOffset = new ImuLeverArmOffsets(antennaToImuOffset);
            this.antennaToImuOffset.PropertyChanged += (s, e) => RaiseNewPropertyChangedEvent("AntennaToImuOffset", this.antennaToImuOffset);
            this.antennaToReferenceOffset = new ImuLeverArmOffsets(antennaToReferenceOffset);
            this.antennaToReferenceOffset.PropertyChanged += (s, e) => RaiseNewPropertyChangedEvent("AntennaToReferenceOffset", this.antennaToReferenceOffset);
            PropertyHasChanged = propertyHasChanged;
            // Both IMU output channels need an identifier. With fewer than two, canOutput stays
            // null and CanOutput returns null even when IMU integration is enabled.
            if (canOutputIdentifier.Length >= 2)
            {
                // Each raw identifier word carries flags. Masking with 0x9FFFFFFF clears bits 29
                // and 30 and keeps bit 31 to give the identifier passed in. Bit 29 alone gives the
                // flag passed next, which the change handler below writes back from IsInUse. The
                // numbers 795 and 796 are the ones GetCanSignals compares with DefaultIdentifier.
                canOutput = new ObservableCollection<StandardCanOutputChannel>
                {
                    new StandardCanOutputChannel(vbox.UnitType, vbox.Version, 795u, canOutputIdentifier[0] & 0x9FFFFFFF,
                        (canOutputIdentifier[0] & 0x20000000) == 0x20000000, null, CanBusType.All, new ChannelNameAndLength[] { new ChannelNameAndLength("Heading IMU", 16, Properties.VBoxCan.HeadingImu), new ChannelNameAndLength("Roll IMU", 16, Properties.VBoxCan.RollImu),
                        new ChannelNameAndLength("Pitch IMU", 16, Properties.VBoxCan.PitchImu), new ChannelNameAndLength("KF Status", 16, Properties.VBoxCan.KFStatus) }, ByteOrder.Motorola),
                    new StandardCanOutputChannel(vbox.UnitType, vbox.Version, 796u, canOutputIdentifier[1] & 0x9FFFFFFF,
                        (canOutputIdentifier[1] & 0x20000000) == 0x20000000,  null, CanBusType.All, new ChannelNameAndLength[] { new ChannelNameAndLength("Speed raw", 16, Properties.VBoxCan.SpeedRaw),
                        new ChannelNameAndLength("Unused", 48, Properties.VBoxCan.Unused) }, ByteOrder.Motorola)
                };
                // A change to either channel re-encodes it into one word and forwards it as
                // CanOutput_0 or CanOutput_1, reversing the decoding above.
                foreach (var outputChannel in canOutput)
                {
                    outputChannel.PropertyChanged += (s, e) =>
                    {
                        // The index is looked up from the sender, so one handler body serves both
                        // channels; the index becomes the suffix of the forwarded name.
                        var index = canOutput.IndexOf((StandardCanOutputChannel)s);
                        var output = canOutput[index].Identifier;
                        if (canOutput[index].IsExtended)
                        {
                            output = output | 0x80000000; //if selected to be extended, set MSB
                        }
                        if (canOutput[index].IsInUse)
                        {
                            output |= 0x20000000;
                        }
                        // Example: identifier 0x123, extended and in use, gives 0x123 | 0x80000000
                        // | 0x20000000 = 0xA0000123.
                        RaiseNewPropertyChangedEvent($"CanOutput_{index}", output);
                    };
                }
            }
            // The fixed names are also the property names forwarded when either channel changes
            // later.
            CreateWheelSpeedInputs(wheelSpeed1, "WheelSpd 1", ref wheelSpeedInputs[0]);
            CreateWheelSpeedInputs(wheelSpeed2, "WheelSpd 2", ref wheelSpeedInputs[1]);
            CreateWheelSpeedOutput(vbox, wheelSpeedOutputIdentifier);
        }

        /// <summary>
        /// Passed to every VciChannel built here; it returns false for each channel.
        /// </summary>
        private bool IsLoggingEnabled(CanModuleChannel channel)
        {
            return false;
        }

        #region Properties

        /// <summary>
        /// Set once by the constructor. It may be null, which RaiseNewPropertyChangedEvent
        /// tolerates.
        /// </summary>
        private Action<string, object> PropertyHasChanged { get; set; }

        private Func<VehicleEcuDataBase> GetVehicleEcuDataBase { get; set; }

        /// <summary>
        /// Assigning a new object raises only the local notification. The forwarding handler from
        /// the constructor stays attached to the copy made there, and the same holds for the other
        /// two offset properties.
        /// </summary>
        public ImuLeverArmOffsets AntennaToImuOffset
        {
            get { return antennaToImuOffset; }
            set
            {
                antennaToImuOffset = value;
                RaisePropertyChanged("AntennaToImuOffset");
            }
        }

        public ImuLeverArmOffsets AntennaToReferenceOffset
        {
            get { return antennaToReferenceOffset; }
            set
            {
                antennaToReferenceOffset = value;
                RaisePropertyChanged("AntennaToReferenceOffset");
            }
        }

        public ImuLeverArmOffsets AntennaToWheelSpeedOffset
        {
            get { return antennaToWheelSpeedOffset; }
            set
            {
                antennaToWheelSpeedOffset = value;
                RaisePropertyChanged(nameof(AntennaToWheelSpeedOffset));
            }
        }

        /// <summary>
        /// Returns null while IMU integration is off, which hides the channels from binding and
        /// makes GetCanSignals skip them; the stored collection is kept for when integration is
        /// switched back on.
        /// </summary>
        public ObservableCollection<StandardCanOutputChannel> CanOutput
        {
            get
            {
                if (!isImuIntegrationEnabled)
                {
                    return null;
                }

                return canOutput;
            }
            private set
            {
                canOutput = value;
                RaisePropertyChanged("CanOutput");
            }
        }

        public ICommand ClearWheelSpeedInput
        {
            get;
            private set;
        }

        public bool IsAdasModeEnabled
        {
            get { return isAdasModeEnabled; }
            set
            {
                isAdasModeEnabled = value;
                RaiseNewPropertyChangedEvent("IsAdasModeEnabled", value);
            }
        }

        /// <summary>
        /// Acts only when the value differs. It also notifies IsRoofMountEnabled because that
        /// getter depends on this flag.
        /// </summary>
        public bool IsImuInternal
        {
            get { return isImuInternal; }
            set
            {
                if (value != isImuInternal)
                {
                    isImuInternal = value;
                    RaiseNewPropertyChangedEvent("IsImuInternal", value);
                    RaisePropertyChanged("IsRoofMountEnabled");
                }
            }
        }

        /// <summary>
        /// Also notifies CanOutput and WheelSpeedCanOutput because both getters return null while
        /// this flag is false.
        /// </summary>
        public bool IsImuIntegrationEnabled
        {
            get { return isImuIntegrationEnabled; }
            set
            {
                isImuIntegrationEnabled = value;
                RaiseNewPropertyChangedEvent("IsImuIntegrationEnabled", value);
                RaisePropertyChanged(nameof(CanOutput));
                RaisePropertyChanged(nameof(WheelSpeedCanOutput));
            }
        }

        /// <summary>
        /// Reads false whenever the IMU is internal, whatever was stored. The setter stores and
        /// forwards the raw value, so the callback can receive true while the getter reads false.
        /// </summary>
        public bool IsRoofMountEnabled
        {
            get { return !isImuInternal && isRoofMountEnabled; }
            set
            {
                isRoofMountEnabled = value;
                RaiseNewPropertyChangedEvent("IsRoofMountEnabled", value);
            }
        }

        public bool IsWheelSpeedInputEnabled
        {
            // Example: a stored true with integration off reads false. The setter forwards the raw
            // value and notifies WheelSpeedCanOutput because its getter depends on this result.
            get { return isImuIntegrationEnabled && isWheelSpeedInputEnabled; }
            set
            {
                isWheelSpeedInputEnabled = value;
                RaiseNewPropertyChangedEvent(nameof(IsWheelSpeedInputEnabled), value);
                RaisePropertyChanged(nameof(IsWheelSpeedInputEnabled));
                RaisePropertyChanged(nameof(WheelSpeedCanOutput));
            }
        }

        /// <summary>
        /// Replacing the object only notifies locally. The handlers that link the two selectors and
        /// forward their changes stay on the objects made in SetInitialOrientation.
        /// </summary>
        public ImuOrientation SideFacingDown
        {
            get { return sideFacingDown; }
            set
            {
                sideFacingDown = value;
                RaisePropertyChanged("SideFacingDown");
            }
        }

        public ImuOrientation SideFacingForward
        {
            get { return sideFacingForward; }
            set
            {
                sideFacingForward = value;
                RaisePropertyChanged("SideFacingForward");
            }
        }

        /// <summary>
        /// Null unless both IMU integration and wheel-speed input are enabled.
        /// </summary>
        public ObservableCollection<StandardCanOutputChannel> WheelSpeedCanOutput
        {
            get
            {
                if (!IsWheelSpeedInputEnabled)
                {
                    return null;
                }

                return wheelSpeedOutput;
            }
            private set
            {
                wheelSpeedOutput = value;
                RaisePropertyChanged(nameof(WheelSpeedCanOutput));
            }
        }

        public CanModuleChannel[] WheelSpeedInputs
        {
            get { return wheelSpeedInputs; }
            set
            {
                wheelSpeedInputs = value;
                RaisePropertyChanged("WheelSpeedInputs");
            }
        }

        public VehicleEcuDataBase WheelSpeedVehicleDataBase { get; }
        #endregion

        /// <summary>
        /// Builds one editable wheel-speed input from a raw unit record and stores it in the
        /// caller's array slot through ref. The RequestDirection byte packs several flags. Bit
        /// value 128 selects Intel byte order and 1 marks encryption. The values 8, 16, 32 and 64
        /// pick the data format in that priority, so a byte with both 8 and 16 set gives Float.
        /// </summary>
        private void CreateWheelSpeedInputs(VCIUnit_t wheelSpeed, string name, ref CanModuleChannel wheelSpeedInput)
        {
            wheelSpeedInput = new VciChannel(0, IsLoggingEnabled)
            {
                Name = name,
                IsLiveDataSupported = false,
                CanEditName = false,
                CanEditUnits = true,
                CanEditScale = true,
                CanEditOffset = true,
                SupportsMinMax = false
            };
            ((VciChannel)wheelSpeedInput).Identifier = Convert.ToInt32(Maths.ByteSwap(wheelSpeed.RequestID));
            ((VciChannel)wheelSpeedInput).SetSupportsDataLengthCode(true);
            ((VciChannel)wheelSpeedInput).DataLengthCode = wheelSpeed.DLC;
            ((VciChannel)wheelSpeedInput).Length = wheelSpeed.RequestLength;
            ((VciChannel)wheelSpeedInput).ByteOrder = (wheelSpeed.RequestDirection & 128) == 128 ?
                ByteOrder.Intel : ByteOrder.Motorola;
            // In Motorola order the stored start bit moves to the mirrored byte of an eight-byte
            // frame and keeps its position inside that byte: 8n+b becomes 8(7-n)+b. Example: 20
            // (byte 2, bit 4) gives 56 - 32 + 20 = 44. Intel start bits are used unchanged.
            int start = wheelSpeed.RequestPositionStart;
            if (((VciChannel)wheelSpeedInput).ByteOrder == ByteOrder.Motorola)
            {
                start = (56 - ((start / 8) * 16));
                start += wheelSpeed.RequestPositionStart;
            }
            ((VciChannel)wheelSpeedInput).StartBit = (byte)start;
            ((CanModuleChannel)((VciChannel)wheelSpeedInput)).Scale = Maths.ByteSwap(wheelSpeed.Scale);
            ((CanModuleChannel)((VciChannel)wheelSpeedInput)).Offset = Maths.ByteSwap(wheelSpeed.Offset);
            // Checks run from 8 upward and the first match wins; with none of 8, 16, 32 or 64 set,
            // the format is Unsigned.
            if ((wheelSpeed.RequestDirection & 8) == 8)
            {
                ((VciChannel)wheelSpeedInput).DataFormat = DataFormat.Float;
            }
            else if ((wheelSpeed.RequestDirection & 16) == 16)
            {
                ((VciChannel)wheelSpeedInput).DataFormat = DataFormat.Signed;
            }
            else if ((wheelSpeed.RequestDirection & 32) == 32)
            {
                ((VciChannel)wheelSpeedInput).DataFormat = DataFormat.Text;
            }
            else if ((wheelSpeed.RequestDirection & 64) == 64)
            {
                ((VciChannel)wheelSpeedInput).DataFormat = DataFormat.Hexadecimal;
            }
            else
            {
                ((VciChannel)wheelSpeedInput).DataFormat = DataFormat.Unsigned;
            }
            ((VciChannel)wheelSpeedInput).IsEncrypted = (wheelSpeed.RequestDirection & 1) == 1;
            // Hooked last, so the setup above raises nothing. Later edits forward the channel
            // object itself under the slot name.
            wheelSpeedInput.PropertyChanged += (s, e) => RaiseNewPropertyChangedEvent(name, s);
        }

        /// <summary>
        /// True when the argument is a VciChannel and any tested field differs from the values
        /// ExecuteClearWheelSpeedInput writes. Any other argument, including null, gives false.
        /// </summary>
        private bool CanClearWheelSpeedInput(object param)
        {
            bool output = false;
            if (param is VciChannel vciChannel)
            {
                output = vciChannel.Identifier != 0 || vciChannel.StartBit != 0 || vciChannel.Length != 1 || vciChannel.Scale != 1 ||
                    vciChannel.Offset != 0 || vciChannel.DataFormat != DataFormat.Unsigned || vciChannel.DataLengthCode != 8 || vciChannel.IsEncrypted;
            }
            return output;
        }

        /// <summary>
        /// Builds the single wheel-speed output channel with the same identifier decoding as the
        /// IMU outputs and the default number 797, which GetCanSignals matches.
        /// </summary>
        private void CreateWheelSpeedOutput(SpeedSensorModule vbox, uint wheelSpeedOutputIdentifier)
        {
            wheelSpeedOutput = new ObservableCollection<StandardCanOutputChannel>
            {
                new StandardCanOutputChannel(vbox.UnitType, vbox.Version, 797u, wheelSpeedOutputIdentifier & 0x9FFFFFFF,
                    (wheelSpeedOutputIdentifier & 0x20000000) == 0x20000000, null, CanBusType.All, new ChannelNameAndLength[] { new ChannelNameAndLength("Wheel Speed 1", 32, Properties.VBoxCan.WheelSpeed1),
                    new ChannelNameAndLength("Wheel Speed 2", 32, Properties.VBoxCan.WheelSpeed2) }, ByteOrder.Motorola)
            };
            // Re-encodes the channel with the same bit layout as the IMU outputs, bit 31 for
            // extended and bit 29 for in use, and forwards the word under the WheelSpeedCanOutput
            // name.
            wheelSpeedOutput[0].PropertyChanged += (s, e) =>
            {
                var output = wheelSpeedOutput[0].Identifier;
                if (wheelSpeedOutput[0].IsExtended)
                {
                    output = output | 0x80000000; //if selected to be extended, set MSB
                }
                if (wheelSpeedOutput[0].IsInUse)
                {
                    output |= 0x20000000;
                }
                RaiseNewPropertyChangedEvent(nameof(WheelSpeedCanOutput), output);
            };
        }

        /// <summary>
        /// Resets the channel to the defaults that CanClearWheelSpeedInput tests against. If the
        /// channel raises change events on these assignments, each one is forwarded under the slot
        /// name by the handler from CreateWheelSpeedInputs.
        /// </summary>
        private void ExecuteClearWheelSpeedInput(object param)
        {
            if (param is VciChannel vciChannel)
            {
                vciChannel.Identifier = 0;
                vciChannel.StartBit = 0;
                vciChannel.Length = 1;
                vciChannel.Scale = 1;
                vciChannel.Offset = 0;
                vciChannel.DataFormat = DataFormat.Unsigned;
                vciChannel.DataLengthCode = 8;
                vciChannel.Units = "";
                vciChannel.IsEncrypted = false;
                vciChannel.IsExtended = false;
            }
        }

        /// <summary>
        /// Central path for edits: it notifies local binding listeners first, then passes the name
        /// and value to the owner's callback when one was given.
        /// </summary>
        private void RaiseNewPropertyChangedEvent(string propertyName, object value)
        {
            RaisePropertyChanged(propertyName);
            PropertyHasChanged?.Invoke(propertyName, value);
        }

        /// <summary>
        /// Returns the four sides perpendicular to the given one, leaving out that side and its
        /// opposite. The order is fixed, and callers use the first item as a default. Example:
        /// FacingLeft gives FacingUp, FacingDown, FacingForward, FacingRearward. A side matching no
        /// case gives an empty collection.
        /// </summary>
        private ObservableCollection<ImuSide> SetAvailableOrientations(ImuSide selectedSide)
        {
            List<ImuSide> sides = new List<ImuSide>(4);
            switch (selectedSide)
            {
                case ImuSide.FacingUp:
                case ImuSide.FacingDown:
                    sides.Add(ImuSide.FacingForward);
                    sides.Add(ImuSide.FacingRearward);
                    sides.Add(ImuSide.FacingLeft);
                    sides.Add(ImuSide.FacingRight);
                    break;
                case ImuSide.FacingForward:
                case ImuSide.FacingRearward:
                    sides.Add(ImuSide.FacingUp);
                    sides.Add(ImuSide.FacingDown);
                    sides.Add(ImuSide.FacingLeft);
                    sides.Add(ImuSide.FacingRight);
                    break;
                case ImuSide.FacingLeft:
                case ImuSide.FacingRight:
                    sides.Add(ImuSide.FacingUp);
                    sides.Add(ImuSide.FacingDown);
                    sides.Add(ImuSide.FacingForward);
                    sides.Add(ImuSide.FacingRearward);
                    break;
            }
            return new ObservableCollection<ImuSide>(sides);
        }

        /// <summary>
        /// Turns two raw integers into a consistent downward and forward pair. A valid downward
        /// side wins, and the forward side is kept only if it is perpendicular to it; otherwise the
        /// first perpendicular side is used. With only a forward side valid, the downward side is
        /// derived from it. With neither valid, FacingDown and its first perpendicular side are
        /// used. Example: down FacingDown with forward FacingUp gives forward FacingForward.
        /// </summary>
        private void SetInitialOrientation(int downwardFacingOrientation, int forwardFacingOrientation)
        {
            // Numbers that name no ImuSide member become the -1 marker, so they never reach
            // SetAvailableOrientations.
            ImuSide downwardSelected = Enum.IsDefined(typeof(ImuSide), downwardFacingOrientation) ? (ImuSide)downwardFacingOrientation : (ImuSide)(-1);
            ImuSide forwardSelected = Enum.IsDefined(typeof(ImuSide), forwardFacingOrientation) ? (ImuSide)forwardFacingOrientation : (ImuSide)(-1);
            ObservableCollection<ImuSide> downwardSides;
            ObservableCollection<ImuSide> forwardSides;
            if (downwardSelected != (ImuSide)(-1))
            {
                downwardSides = SetAvailableOrientations(downwardSelected);
                if ((forwardSelected == (ImuSide)(-1)) || !downwardSides.Contains(forwardSelected))
                {
                    forwardSelected = downwardSides[0];
                }
                forwardSides = SetAvailableOrientations(forwardSelected);
            }
            else if (forwardSelected != (ImuSide)(-1))
            {
                forwardSides = SetAvailableOrientations(forwardSelected);
                downwardSelected = forwardSides[0];
                downwardSides = SetAvailableOrientations(downwardSelected);
            }
            else
            {
                downwardSelected = ImuSide.FacingDown;
                downwardSides = SetAvailableOrientations(downwardSelected);
                forwardSelected = downwardSides[0];
                forwardSides = SetAvailableOrientations(forwardSelected);
            }
            // Each selector is offered the sides perpendicular to the other's selection, so the
            // two choices can never lie on the same axis.
            sideFacingDown = new ImuOrientation(downwardSelected, forwardSides);
            sideFacingForward = new ImuOrientation(forwardSelected, downwardSides);
            // Only SelectedSide changes matter here: the other selector's choices are rebuilt and
            // the new side is forwarded as an integer.
            sideFacingDown.PropertyChanged += (s, e) =>
            {
                if (e.PropertyName.Equals("SelectedSide"))
                {
                    sideFacingForward.AvailableSides = SetAvailableOrientations(sideFacingDown.SelectedSide);
                    RaiseNewPropertyChangedEvent("SideFacingDown", (int)sideFacingDown.SelectedSide);
                }
            };
            sideFacingForward.PropertyChanged += (s, e) =>
            {
                if (e.PropertyName.Equals("SelectedSide"))
                {
                    sideFacingDown.AvailableSides = SetAvailableOrientations(sideFacingForward.SelectedSide);
                    RaiseNewPropertyChangedEvent("SideFacingForward", (int)sideFacingForward.SelectedSide);
                }
            };
        }

        /// <summary>
        /// Builds fixed signal definitions for in-use output channels. Because it reads the public
        /// properties, IMU channels appear only with integration on, and wheel-speed channels only
        /// with both integration and wheel-speed input on. Otherwise the result is empty. Channels
        /// are matched by DefaultIdentifier, and each signal records that default number rather
        /// than the identifier chosen by the user.
        /// </summary>
        internal IEnumerable<CanFullSignal> GetCanSignals()
        {
            Collection<CanFullSignal> fullSignals = new Collection<CanFullSignal>();
            if (CanOutput != null)
            {
                foreach (var canChannel in from s in CanOutput where s.IsInUse select s)
                {
                    switch (canChannel.DefaultIdentifier)
                    {
                        // Limits follow from width and scale: 16 unsigned bits at 0.01 give 65535
                        // × 0.01 = 655.35. Signed 16 bits give -32768 × 0.01 = -327.68 up to 32767
                        // × 0.01 = 327.67.
                        case 795:
                            fullSignals.Add(new CanFullSignal()
                            {
                                Name = "Head_IMU",
                                Units = "Degrees",
                                Scale = 0.01,
                                Offset = 0.0,
                                Maximum = 655.35,
                                Minimum = 0.0,
                                Identifier = 795,
                                DataLengthCode = 8,
                                ByteOrder = ByteOrder.Motorola,
                                DataFormat = DataFormat.Unsigned,
                                StartBit = 8,
                                Length = 16,
                                Group = "IMU_5"
                            });
                            fullSignals.Add(new CanFullSignal()
                            {
                                Name = "Roll_IMU",
                                Units = "Degrees",
                                Scale = 0.01,
                                Offset = 0.0,
                                Maximum = 327.67,
                                Minimum = -327.68,
                                Identifier = 795,
                                DataLengthCode = 8,
                                ByteOrder = ByteOrder.Motorola,
                                DataFormat = DataFormat.Signed,
                                StartBit = 24,
                                Length = 16,
                                Group = "IMU_5"
                            });
                            fullSignals.Add(new CanFullSignal()
                            {
                                Name = "Pitch_IMU",
                                Units = "Degrees",
                                Scale = 0.01,
                                Offset = 0.0,
                                Maximum = 327.67,
                                Minimum = -327.68,
                                Identifier = 795,
                                DataLengthCode = 8,
                                ByteOrder = ByteOrder.Motorola,
                                DataFormat = DataFormat.Signed,
                                StartBit = 40,
                                Length = 16,
                                Group = "IMU_5"
                            });
                            // Twelve unsigned bits at scale 1 reach 4095.
                            fullSignals.Add(new CanFullSignal()
                            {
                                Name = "KF_Status",
                                Units = "",
                                Scale = 1,
                                Offset = 0.0,
                                Maximum = 4095,
                                Minimum = 0.0,
                                Identifier = 795,
                                DataLengthCode = 8,
                                ByteOrder = ByteOrder.Motorola,
                                DataFormat = DataFormat.Unsigned,
                                StartBit = 56,
                                Length = 12,
                                Group = "IMU_5"
                            });
                            break;
                        case 796:
                            fullSignals.Add(new CanFullSignal()
                            {
                                Name = "Heading_raw",
                                Units = "Degrees",
                                Scale = 0.01,
                                Offset = 0.0,
                                Maximum = 655.35,
                                Minimum = 0.0,
                                Identifier = 796,
                                DataLengthCode = 8,
                                ByteOrder = ByteOrder.Motorola,
                                DataFormat = DataFormat.Unsigned,
                                StartBit = 40,
                                Length = 16,
                                Group = "IMU_6"
                            });
                            fullSignals.Add(new CanFullSignal()
                            {
                                Name = "Head_imu2",
                                Units = "Degrees",
                                Scale = 0.01,
                                Offset = 0.0,
                                Maximum = 655.35,
                                Minimum = 0.0,
                                Identifier = 796,
                                DataLengthCode = 8,
                                ByteOrder = ByteOrder.Motorola,
                                DataFormat = DataFormat.Unsigned,
                                StartBit = 24,
                                Length = 16,
                                Group = "IMU_6"
                            });
                            // The maximum is 65535 × 0.01852 = 1213.7082.
                            fullSignals.Add(new CanFullSignal()
                            {
                                Name = "Speed_Raw_kmh",
                                Units = "Km/h",
                                Scale = 0.01852,
                                Offset = 0,
                                Maximum = 1213.7082,
                                Minimum = 0.0,
                                Identifier = 796,
                                DataLengthCode = 8,
                                ByteOrder = ByteOrder.Motorola,
                                DataFormat = DataFormat.Unsigned,
                                StartBit = 8,
                                Length = 16,
                                Group = "IMU_6"
                            });
                            break;
                        // Channels with any other default number add nothing.
                        default:
                            break;
                    }
                }
            }
            if (WheelSpeedCanOutput != null)
            {
                foreach (var canChannel in from s in WheelSpeedCanOutput where s.IsInUse select s)
                {
                    // Both signals are 32-bit floats, and the ±3.4E38 limits match the range of a
                    // single-precision float.
                    if (canChannel.DefaultIdentifier == 797u)
                    {
                        fullSignals.Add(new CanFullSignal()
                        {
                            Name = "WSpd1",
                            Units = "Km/h",
                            Scale = 1,
                            Offset = 0.0,
                            Maximum = 3.4E38,
                            Minimum = -3.4E38,
                            Identifier = 797,
                            DataLengthCode = 8,
                            ByteOrder = ByteOrder.Motorola,
                            DataFormat = DataFormat.Float,
                            StartBit = 24,
                            Length = 32,
                            Group = "WheelSpeed"
                        });
                        fullSignals.Add(new CanFullSignal()
                        {
                            Name = "WSpd2",
                            Units = "Km/h",
                            Scale = 1,
                            Offset = 0.0,
                            Maximum = 3.4E38,
                            Minimum = -3.4E38,
                            Identifier = 797,
                            DataLengthCode = 8,
                            ByteOrder = ByteOrder.Motorola,
                            DataFormat = DataFormat.Float,
                            StartBit = 56,
                            Length = 32,
                            Group = "WheelSpeed"
                        });
                    }
                }
            }
            // A new collection is built on every call, so the result does not change when settings
            // change later.
            return fullSignals;
        }
    }
}
