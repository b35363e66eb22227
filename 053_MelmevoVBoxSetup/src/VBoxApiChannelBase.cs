/*
 * Wraps one channel of a VBox module as a bindable, editable object, and converts it to and from
 * the byte layout of a settings record. The constructor and FromRsfSettingsObject decode status
 * bits into the logging, CAN and serial flags, and ToRsfSettingsObject packs those flags back into
 * one status byte. Edits go through the IEditableObject cycle: BeginEdit keeps a backup copy,
 * CancelEdit restores it, and EndEdit sets HasBeenEdited when the values differ. While an edit is
 * open, incoming live values are rescaled from the old scale and offset to the new ones. The
 * internal helpers change flag fields directly without raising events, so callers raise the
 * matching notifications afterwards.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Text;
using Melmevo.Comms.Serial.ComPort.ApiProtocol;
using Melmevo.Core;
using Melmevo.DataSource;
using Melmevo.FileRoutines;
using static Melmevo.FileRoutines.MelmevoDataFile.VbbFile;
using Melmevo.Utilities.Win;
using Melmevo.WPF.Utilities;

namespace Melmevo.VBox.Setup
{
    public partial class VBoxApiChannelBase : BasePropertyChanged, IVBoxApiChannel, IApiChannel, ILiveData, IEditableObject
    {
        /// <summary>
        /// Bit n of each GNSS mask stands for channel index n; the static helpers below test a
        /// channel by shifting 1 left by its index.
        /// </summary>
        private static int GnssStandardSerialChannels = 268435583;
        private static int GnssNotAvailableChannels = 134279168;
        /// <summary>
        /// Hidden channels are the union of both masks, so a channel in either one is hidden from
        /// the UI.
        /// </summary>
        private static int GnssHiddenChannels = GnssStandardSerialChannels | GnssNotAvailableChannels;

        /// <summary>
        /// Name and unit text is cut to these lengths whenever the Name and Units setters assign
        /// it.
        /// </summary>
        private const int MaxLengthName = 10;
        private const int MaxLengthUnits = 9;

        internal bool IsHidden { get; private set; }

        /// <summary>
        /// A channel is offered for use only when it is usable and not hidden; VBoxApiChannelPair
        /// drops any channel that fails this test.
        /// </summary>
        internal bool IsValid => IsUsable && !IsHidden;

        public bool IsUsable { get; private set; } = true;

        #region #fields
        private List<Tuple<ObdUnitTypes, double, double>> availableScaledUnits;

        private ReadOnlyCollection<string> availableUnits;

        private AdvancedLoggingUsage advancedLoggingUsage;

        private CanPassThroughUsage canPassThroughUsage;

        private bool hasBeenEdited;

        private bool isEditing;

        private bool isLoggingDisabled;

        private string name;

        private string units;

        private double scale;

        private double offset;

        private OutputConfigureUsage outputConfigureUsage;

        private double? liveData;

        private bool canEdit = true;

        private bool canEditOffset = true;

        private bool canEditName = true;

        private bool canEditScale = true;

        private bool canEditUnits = true;
        #endregion

        private byte[] extraInformation;

        protected bool isBeingLogged;

        private bool isBeingSentOverSerial;

        protected bool isBeingSentOverCan;

        private bool forceEdit;

        /// <summary>
        /// Gives BeginEdit a blank object to hold the backup copy, without needing a module id or
        /// status.
        /// </summary>
        private VBoxApiChannelBase()
        {
            // private constructor, don't want unitialised channels
        }

        public VBoxApiChannelBase(RecordId id, byte channelIndex, (string name, string units, float scale, float offset, ChannelStatusBits status, byte[] extraInfo) channel, List<string> fixedUnits = null)
        {
            this.name = channel.name;
            this.units = channel.units;
            this.scale = channel.scale;
            this.offset = channel.offset;
            isBeingLogged = (channel.status & ChannelStatusBits.LogRequired) == ChannelStatusBits.LogRequired;
            isBeingSentOverCan = (channel.status & ChannelStatusBits.SendCanRequired) == ChannelStatusBits.SendCanRequired;
            // Serial output counts as on only when all three COM port bits are set, or when the
            // GNSS module always sends this channel; a single port bit alone leaves it off.
            isBeingSentOverSerial = (AlwaysSendOverSerial(id, channelIndex)) || ((channel.status & (ChannelStatusBits.SendComPort2Required | ChannelStatusBits.SendComPort3Required | ChannelStatusBits.SendComPort4Required)) == (ChannelStatusBits.SendComPort2Required | ChannelStatusBits.SendComPort3Required | ChannelStatusBits.SendComPort4Required));
            // A set reserved bit marks the channel as unusable, which blocks the LoadRcfSettings
            // overloads and hides the channel from pairs.
            this.IsUsable = (channel.status & ChannelStatusBits.RESERVED_USEDINTERNALLY) != ChannelStatusBits.RESERVED_USEDINTERNALLY;
            // Only external modules read the external CAN flag from the status bits; every other
            // module forces it off.
            if (id.IsExternalModule())
            {
                this.IsExternalCan = channel.status.HasFlag(ChannelStatusBits.IsCalculatedChannel_InRS3FilesThisIsTheIsMovingBit);
            }
            else
            {
                this.IsExternalCan = false;
            }

            this.Index = channelIndex;
            this.ModuleId = id;
            // Copies the extra bytes into a new array, so later edits to ExtraInformation do not
            // write into the caller's array.
            extraInformation = new byte[channel.extraInfo.Length];
            for (int i = 0; i < channel.extraInfo.Length; i++)
            {
                extraInformation[i] = channel.extraInfo[i];
            }
            // Fixed units are kept only when supplied; with no list, AvailableUnits stays null
            // until scaled units or SetAvailableUnits provide one.
            if (fixedUnits != null)
            {
                availableUnits = new ReadOnlyCollection<string>(fixedUnits);
            }

            IsHidden = HideFromUi(id, channelIndex);
        }

        public AdvancedLoggingUsage AdvancedLoggingUsage
        {
            get { return advancedLoggingUsage; }
            set
            {
                if (advancedLoggingUsage != value)
                {
                    advancedLoggingUsage = value;
                    RaisePropertyChanged(nameof(AdvancedLoggingUsage));
                }
            }
        }

        /// <summary>
        /// Setting scaled units also raises AvailableUnits, because that list is built from this
        /// one.
        /// </summary>
        public List<Tuple<ObdUnitTypes, double, double>> AvailableScaledUnits
        {
            get { return availableScaledUnits; }
            set
            {
                availableScaledUnits = value;
                RaisePropertyChanged(nameof(AvailableScaledUnits));
                RaisePropertyChanged(nameof(AvailableUnits));
            }
        }

        /// <summary>
        /// A scaled unit list takes precedence: its unit types become localised names in a new list
        /// on each read, and the fixed list is returned only when there are no scaled units.
        /// </summary>
        public ReadOnlyCollection<string> AvailableUnits
        {
            get
            {
                if (availableScaledUnits == null)
                {
                    return availableUnits;
                }

                var units = new List<string>();
                foreach (var unit in availableScaledUnits)
                {
                    units.Add(unit.Item1.LocalisedString());
                }

                return new ReadOnlyCollection<string>(units);
            }
            private set { availableUnits = value; }
        }

        public VBoxApiChannelBase Backup { get; private set; }

        public bool CanEdit
        {
            get
            {
                return canEdit;
            }

            protected internal set
            {
                canEdit = value;
                RaisePropertyChanged(nameof(CanEdit));
            }
        }

        public bool CanEditName
        {
            get
            {
                return canEditName;
            }

            protected internal set
            {
                canEditName = value;
                RaisePropertyChanged(nameof(CanEditName));
            }
        }

        public bool CanEditOffset
        {
            get
            {
                return canEditOffset;
            }

            protected internal set
            {
                canEditOffset = value;
                RaisePropertyChanged(nameof(CanEditOffset));
            }
        }

        public bool CanEditScale
        {
            get
            {
                return canEditScale;
            }

            protected internal set
            {
                canEditScale = value;
                RaisePropertyChanged(nameof(CanEditScale));
            }
        }

        public bool CanEditUnits
        {
            get
            {
                return canEditUnits;
            }

            protected internal set
            {
                canEditUnits = value;
                RaisePropertyChanged(nameof(CanEditUnits));
            }
        }

        /// <summary>
        /// Changing this raises change notices for all four CanEdit flags, so bound views read them
        /// again.
        /// </summary>
        protected internal bool ForceEdit
        {
            get { return forceEdit; }
            set
            {
                if (value != forceEdit)
                {
                    forceEdit = value;
                    RaisePropertyChanged(nameof(CanEditName));
                    RaisePropertyChanged(nameof(CanEditUnits));
                    RaisePropertyChanged(nameof(CanEditScale));
                    RaisePropertyChanged(nameof(CanEditOffset));
                }
            }
        }

        public CanPassThroughUsage CanPassThroughUsage
        {
            get { return canPassThroughUsage; }
            set
            {
                if (value != canPassThroughUsage)
                {
                    canPassThroughUsage = value;
                    RaisePropertyChanged(nameof(CanPassThroughUsage));
                }
            }
        }

        public byte[] ExtraInformation
        {
            get { return extraInformation; }
            set
            {
                if (extraInformation != value)
                {
                    extraInformation = value;
                    RaisePropertyChanged(nameof(ExtraInformation));
                }
            }
        }

        public bool HasBeenEdited
        {
            get { return hasBeenEdited; }
            private set
            {
                hasBeenEdited = value;
                RaisePropertyChanged(nameof(HasBeenEdited));
            }
        }

        public byte Index { get; set; }

        /// <summary>
        /// While logging is disabled, any assigned value is turned into false. Turning logging off
        /// also turns CAN output off, so a channel is never sent over CAN without being logged.
        /// </summary>
        public bool IsBeingLogged
        {
            get { return isBeingLogged; }
            set
            {
                if (IsLoggingDisabled)
                {
                    value = false;
                }

                if (IsBeingLogged != value)
                {
                    isBeingLogged = value;
                    RaisePropertyChanged(nameof(IsBeingLogged));
                    if (!value)
                    {
                        IsBeingSentOverCan = false;
                    }
                }
            }
        }

        public bool IsBeingSentOverCan
        {
            get
            {
                return isBeingSentOverCan;
            }

            set
            {
                if (isBeingSentOverCan != value)
                {
                    isBeingSentOverCan = value;
                    RaisePropertyChanged(nameof(IsBeingSentOverCan));
                }
            }
        }

        public bool IsBeingSentOverSerial
        {
            get { return isBeingSentOverSerial; }
            set
            {
                if (isBeingSentOverSerial != value)
                {
                    isBeingSentOverSerial = value;
                    RaisePropertyChanged(nameof(IsBeingSentOverSerial));
                }
            }
        }

        /// <summary>
        /// Example: a name of "   " or a channel with logging disabled reports false; any non-blank
        /// name with logging enabled reports true.
        /// </summary>
        public virtual bool IsConfiguredOk
        {
            get
            {
                return !string.IsNullOrWhiteSpace(Name) && !IsLoggingDisabled;
            }
        }

        public bool IsEditing
        {
            get
            {
                return isEditing;
            }

            // Opening an edit captures the current scale and offset for rescaling live data;
            // closing it sets both to null.
            private set
            {
                if (isEditing != value)
                {
                    isEditing = value;
                    if (value)
                    {
                        OldScale = Scale;
                        OldOffset = Offset;
                    }
                    else
                    {
                        OldScale = null;
                        OldOffset = null;
                    }
                }
            }
        }

        public bool IsExternalCan { get; protected internal set; }

        public bool IsLoggingDisabled
        {
            get { return isLoggingDisabled; }
            // Disabling logging clears IsBeingLogged through its setter, which in turn clears CAN
            // output.
            set
            {
                if (value != isLoggingDisabled)
                {
                    isLoggingDisabled = value;
                    if (isLoggingDisabled)
                    {
                        IsBeingLogged = false;
                    }

                    RaisePropertyChanged(nameof(IsConfiguredOk));
                }
            }
        }

        public string Name
        {
            get { return name; }
            // The name is trimmed to ten characters before comparing, so assigning a longer name
            // that shares the first ten characters changes nothing and raises no event.
            set
            {
                value = value.TrimToLength(MaxLengthName);
                if (name != value)
                {
                    name = value;
                    RaisePropertyChanged(nameof(Name));
                    RaisePropertyChanged(nameof(IsConfiguredOk));
                    // SetLogState does nothing here; subclasses override it to react to a new
                    // name.
                    SetLogState();
                }
            }
        }

        public double Offset
        {
            get { return offset; }
            set
            {
                if (offset != value)
                {
                    offset = value;
                    RaisePropertyChanged(nameof(Offset));
                }
            }
        }

        public double Scale
        {
            get { return scale; }
            set
            {
                if (scale != value)
                {
                    scale = value;
                    RaisePropertyChanged(nameof(Scale));
                }
            }
        }

        public virtual string Units
        {
            get { return units; }
            // Units are trimmed to nine characters before comparing, the same length that
            // VBoxApiChannelHelper uses when matching temperature units.
            set
            {
                value = value.TrimToLength(MaxLengthUnits);
                if (units != value)
                {
                    units = value;
                    RaisePropertyChanged(nameof(Units));
                }
            }
        }

        public bool IsLiveDataRequired { get; set; }

        public double? LiveData
        {
            get
            {
                return liveData;
            }

            // During an edit, an incoming value is converted back to its raw form with the old
            // scale and offset, then scaled again with the current ones. Example: old scale 2, old
            // offset 1 and an incoming 11 give a raw 5; with a new scale of 3 and offset 0 the
            // stored value is 15.
            internal set
            {
                if (liveData != value)
                {
                    if (IsEditing)
                    {
                        // If the old values are null, the defaults of offset 0 and scale 1 leave
                        // the incoming value unscaled before the current scale and offset are
                        // applied.
                        value = ((value - (OldOffset ?? 0)) / (OldScale ?? 1)) * Scale + Offset;
                    }

                    liveData = value;
                    RaisePropertyChanged(nameof(LiveData));
                }
            }
        }

        public double? OldOffset { get; private set; }

        public double? OldScale { get; private set; }

        /// <summary>
        /// Keeps the scale and offset the live data were last scaled with.
        /// </summary>
        public void UpdateOldScaleOffset(double scale, double offset)
        {
            OldScale = scale;
            OldOffset = offset;
        }

        public OutputConfigureUsage OutputConfigureUsage
        {
            get { return outputConfigureUsage; }
            set
            {
                if (outputConfigureUsage != value)
                {
                    outputConfigureUsage = value;
                    RaisePropertyChanged(nameof(OutputConfigureUsage));
                }
            }
        }

        /// <summary>
        /// GNSS always sends speed data out on its standard serial ports. E.g. To use GpsSpeedStdSerial, you simply have to activate the channel on VBOXTestDrive and GNSS will send the data out on its standard serial ports. 
        /// </summary>
        /// <param name="vbbId">The <see cref="RecordId"/> of the module that contains this channel.</param>
        /// <param name="channelIndex">The channel index of this channel.</param>
        /// <returns><c>True</c> if this channel is always sent out on the standard serial ports.</returns>
        public static bool AlwaysSendOverSerial(RecordId vbbId, byte channelIndex)
        {
            // True only for the GNSS module, when the channel's bit is set in the standard serial
            // mask; every other module returns false.
            return vbbId == RecordId.RT_ACQ_GNSS_VBOX_MODULE && ((1 << channelIndex) & GnssStandardSerialChannels) != 0;
        }

        public static bool HideFromUi(RecordId vbbId, byte channelIndex)
        {
            // True only for the GNSS module, when the channel's bit falls in either the standard
            // serial mask or the not-available mask.
            return vbbId == RecordId.RT_ACQ_GNSS_VBOX_MODULE && ((1 << channelIndex) & GnssHiddenChannels) != 0;
        }

        /// <summary>
        /// Due to different firmware in GNSS, there are some channels that can be assigned to VBox Testdrive and will be shown, but GNSS doesn't hold values for, leading to confusion. 
        /// </summary>
        public static bool IsUsedInAvailableChannels(RecordId vbbId, byte channelIndex)
        {
            // Every non-GNSS channel counts as available; a GNSS channel counts only if its bit is
            // not in the not-available mask.
            return vbbId != RecordId.RT_ACQ_GNSS_VBOX_MODULE || ((1 << channelIndex) & GnssNotAvailableChannels) == 0;
        }

        void IVBoxApiChannel.RaisePropertyChanged(string propertyName)
        {
            RaisePropertyChanged(propertyName);
        }

        /// <summary>
        /// Hook called after a name change; the base class does nothing.
        /// </summary>
        internal virtual void SetLogState()
        {
        }

        public void BeginEdit()
        {
            // A second BeginEdit while an edit is already open is ignored, so the first backup is
            // kept.
            if (!IsEditing)
            {
                Backup = new VBoxApiChannelBase();
                HasBeenEdited = false;
                // The backup holds only the values CopyTo carries, which are name, units, scale,
                // offset, the three output flags, the two usage values and the extra bytes.
                CopyTo(Backup);
                OldScale = Scale;
                OldOffset = Offset;
                IsEditing = true;
            }
        }

        public void CancelEdit()
        {
            // Restoring goes through the public setters, so each restored value raises its own
            // change notice.
            if (IsEditing)
            {
                Backup.CopyTo(this);
                IsEditing = false;
            }
        }

        public void ClearHasBeenEdited()
        {
            HasBeenEdited = false;
        }

        public void EndEdit()
        {
            if (IsEditing)
            {
                IsEditing = false;
                // HasBeenEdited is set only when Equals reports the current channel differs from
                // the backup; it is never cleared here, only by BeginEdit and ClearHasBeenEdited.
                if (!Equals(Backup))
                {
                    HasBeenEdited = true;
                }
            }
        }

        /// <summary>
        /// The record holds, in order: the channel index, the status byte, scale and offset as
        /// 8-byte doubles with the most significant byte first, then length-prefixed UTF-8 name,
        /// units and extra bytes. Example: a 5-byte name occupies bytes 19 to 23, the units length
        /// is at byte 24, 4-byte units occupy bytes 25 to 28, the extra length is at byte 29 and
        /// the extra bytes start at byte 30.
        /// </summary>
        public static IApiChannel FromRsfSettingsObject(RecordId moduleId, byte[] channelData, int channelIndexOffset = 0)
        {
            double ReadDouble(int index)
            {
                doubleUnion value = new doubleUnion
                {
                    b7_MSB = channelData[index],
                    b6 = channelData[index + 1],
                    b5 = channelData[index + 2],
                    b4 = channelData[index + 3],
                    b3 = channelData[index + 4],
                    b2 = channelData[index + 5],
                    b1 = channelData[index + 6],
                    b0_LSB = channelData[index + 7]
                };
                return value.data;
            }
            // The offset argument is added to the stored index before the byte cast, and scale and
            // offset are narrowed from double to float to fit the constructor's tuple.
            return new VBoxApiChannelBase(moduleId, (byte)(channelData[0] + channelIndexOffset),
                (Encoding.UTF8.GetString(channelData, 19, channelData[18]),
                Encoding.UTF8.GetString(channelData, 20 + channelData[18], channelData[19 + channelData[18]]),
                Convert.ToSingle(ReadDouble(2)), Convert.ToSingle(ReadDouble(10)), 
                    (ChannelStatusBits)channelData[1],
                channelData.Skip(21 + channelData[18] + channelData[19 + channelData[18]]).Take(channelData[20 + channelData[18] + channelData[19 + channelData[18]]]).ToArray()));
        }

        /// <summary>
        /// Writes the same layout that FromRsfSettingsObject reads: index, status, two big-endian
        /// doubles, then name, units and extra bytes, each preceded by a one-byte length.
        /// </summary>
        internal byte[] ToRsfSettingsObject()
        {
            List<byte> result = new List<byte>(50);
            void AddDouble(double value)
            {
                var image = new doubleUnion { data = value };
                result.Add(image.b7_MSB);
                result.Add(image.b6);
                result.Add(image.b5);
                result.Add(image.b4);
                result.Add(image.b3);
                result.Add(image.b2);
                result.Add(image.b1);
                result.Add(image.b0_LSB);
            }

            result.Add(this.Index);

            // The status byte is built from the current flags, and serial output sets all three
            // COM port bits at once, matching the all-three test the constructor uses when
            // reading.
            byte status = 0;
            if (this.IsBeingLogged)
            {
                status |= (byte)ChannelStatusBits.LogRequired;
            }

            if (this.IsBeingSentOverCan)
            {
                status |= (byte)ChannelStatusBits.SendCanRequired;
            }

            if (this.IsBeingSentOverSerial)
            {
                status |= (byte) (ChannelStatusBits.SendComPort2Required | ChannelStatusBits.SendComPort3Required |
                                  ChannelStatusBits.SendComPort4Required);
            }

            if (!this.IsUsable)
            {
                status |= (byte)ChannelStatusBits.RESERVED_USEDINTERNALLY;
            }

            if (this.IsExternalCan)
            {
                status |= (byte) ChannelStatusBits.IsCalculatedChannel_InRS3FilesThisIsTheIsMovingBit;
            }
            result.Add(status);

            AddDouble(this.scale);
            AddDouble(this.Offset);

            var bytes = Encoding.UTF8.GetBytes(this.Name);
            // The length is stored as a single byte, so the reader depends on each text fitting in
            // 255 bytes; the Name and Units setters keep them short.
            result.Add((byte)bytes.Length);
            result.AddRange(bytes);
            bytes = Encoding.UTF8.GetBytes(this.Units);
            result.Add((byte)bytes.Length);
            result.AddRange(bytes);
            result.Add((byte)extraInformation.Length);
            result.AddRange(ExtraInformation);

            return result.ToArray();
        }

        public virtual void Reset(RecordId id, bool channelsAreAlwaysLogged, ResetChannelStatusType resetStatusFlags = ResetChannelStatusType.None)
        {
            // With None nothing changes; any other reset value clears the output flags, and
            // ModuleNotFound also clears the external CAN flag.
            if (resetStatusFlags != ResetChannelStatusType.None)
            {
                ClearLogCanAndSerialStatus(id, channelsAreAlwaysLogged);

                if (resetStatusFlags == ResetChannelStatusType.ModuleNotFound)
                {
                    IsExternalCan = false;
                }
            }
        }

        /// <summary>
        /// Objects that do not implement IVBoxApiChannel are ignored. Index, module id, usability
        /// and live data are not copied, and the extra bytes go into a new array so the two objects
        /// never share one.
        /// </summary>
        protected internal void CopyTo(object copy)
        {
            var channel = copy as IVBoxApiChannel;
            if (channel != null)
            {
                channel.Name = Name;
                channel.Units = Units;
                channel.Scale = Scale;
                channel.Offset = Offset;
                channel.IsBeingLogged = IsBeingLogged;
                channel.IsBeingSentOverCan = IsBeingSentOverCan;
                channel.IsBeingSentOverSerial = IsBeingSentOverSerial;
                channel.AdvancedLoggingUsage = AdvancedLoggingUsage;
                channel.CanPassThroughUsage = CanPassThroughUsage;
                channel.ExtraInformation = new byte[ExtraInformation.Length];
                for (int i = 0; i < channel.ExtraInformation.Length; i++)
                {
                    channel.ExtraInformation[i] = ExtraInformation[i];
                }
            }
        }

        internal void ClearLogCanAndSerialStatus(RecordId vbbId, bool channelsAreAlwaysLogged)
        {
            // Fields are written directly, so no change notices are raised. GNSS channels that
            // always go out on serial keep that flag, and logging is kept when the module always
            // logs its channels.
            isBeingSentOverSerial = AlwaysSendOverSerial(vbbId, Index);
            isBeingSentOverCan = false;
            if (!channelsAreAlwaysLogged)
            {
                isBeingLogged = false;
            }
        }

        /// <summary>
        /// Unusable channels ignore loaded settings. Flags are decoded the same way as in the
        /// constructor, and extra bytes are copied only when the stored length matches the current
        /// array; otherwise the current bytes stay.
        /// </summary>
        internal void LoadRcfSettings(RcfInternalVciChannel settings)
        {
            if (IsUsable)
            {
                name = settings.Name;
                units = settings.Units;
                scale = settings.Scale;
                offset = settings.Offset;
                isBeingLogged = ((int)settings.Status & (int)ChannelStatusBits.LogRequired) == (int)ChannelStatusBits.LogRequired;
                isBeingSentOverCan = ((int)settings.Status & (int)ChannelStatusBits.SendCanRequired) == (int)ChannelStatusBits.SendCanRequired;
                isBeingSentOverSerial = ((int)settings.Status & (int)(ChannelStatusBits.SendComPort2Required | ChannelStatusBits.SendComPort3Required | ChannelStatusBits.SendComPort4Required)) == (int)(ChannelStatusBits.SendComPort2Required | ChannelStatusBits.SendComPort3Required | ChannelStatusBits.SendComPort4Required);

                if (this.extraInformation.Length == settings.ApiExtraInfo.Length)
                {
                    Array.Copy(settings.ApiExtraInfo, extraInformation, extraInformation.Length);
                }
            }
        }

        /// <summary>
        /// Sets the three flags directly without change notices; unusable channels keep their
        /// current flags.
        /// </summary>
        internal void LoadRcfSettings(bool log, bool can, bool serial)
        {
            if (IsUsable)
            {
                isBeingLogged = log;
                isBeingSentOverCan = can;
                isBeingSentOverSerial = serial;
            }
        }

        /// <summary>
        /// Raises notices for both flags, because SetSendOverCan changes them through fields and
        /// raises nothing itself.
        /// </summary>
        internal void RaiseSendOverCanPropertyChanged()
        {
            RaisePropertyChanged(nameof(IsBeingLogged));
            RaisePropertyChanged(nameof(IsBeingSentOverCan));
        }

        internal void RaiseSendOverSerialPropertyChanged()
        {
            RaisePropertyChanged(nameof(IsBeingSentOverSerial));
        }

        /// <summary>
        /// Toggles CAN output and makes logging follow it unless channels are always logged.
        /// Example: with channelsAreAlwaysLogged false and CAN on, CAN turns off, logging turns
        /// off, and serial output is then cleared. A channel that is not configured ends with CAN
        /// and logging off.
        /// </summary>
        internal virtual void SetSendOverCan(bool channelsAreAlwaysLogged)
        {
            if (IsLoggingDisabled || !IsConfiguredOk)
            {
                isBeingSentOverCan = false;
                isBeingLogged = false;
            }
            else
            {
                isBeingSentOverCan = !IsBeingSentOverCan;
                isBeingLogged = channelsAreAlwaysLogged || isBeingSentOverCan;
            }

            // Serial output is dropped only when the channel ends up unlogged and the module does
            // not log all channels.
            if (!channelsAreAlwaysLogged && !isBeingLogged && IsBeingSentOverSerial)
            {
                isBeingSentOverSerial = false;
            }
        }

        internal void ClearSendOverSerialWithNoProeprtyChangedEvent()
        {
            isBeingSentOverSerial = false;
        }

        protected void SetAvailableUnits(IList<string> availableUnits)
        {
            // Null clears the fixed list. The notice is raised here because the private setter
            // does not raise one.
            this.AvailableUnits = availableUnits == null ? null : new ReadOnlyCollection<string>(availableUnits);
            RaisePropertyChanged(nameof(AvailableUnits));
        }

        /// <summary>
        /// Stores a 16-bit value with the high byte at msb and the low byte at lsb. Example: 0x1234
        /// puts 0x12 at msb and 0x34 at lsb. Higher bits of an int are dropped.
        /// </summary>
        protected internal void SetExtraInformation(int msb, int lsb, int value)
        {
            ExtraInformation[lsb] = (byte)value;
            ExtraInformation[msb] = (byte)(value >> 8);
        }

        protected internal void SetExtraInformation(int msb, int lsb, short value)
        {
            ExtraInformation[lsb] = (byte)value;
            ExtraInformation[msb] = (byte)(value >> 8);
        }
    }
}
