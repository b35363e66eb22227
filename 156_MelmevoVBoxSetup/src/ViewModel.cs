/*
 * Edits one module type's configuration as a byte image of its EEPROM. The model's eeprom
 * structure is the single store: each settings property reads or writes one field of it, and shows
 * a default when a stored byte is not a defined enum value. CreateChannels turns the per-slot
 * channel records into channel objects and subscribes to each one's changes, so UI edits are
 * written back into the same structure. BeginEdit snapshots the image, CancelEdit restores it and
 * rebuilds the channels, and EndEdit drops the snapshot. Saving serialises the structure;
 * SetEepromSpecialCode first overwrites fixed byte ranges with bytes read from the unit.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel.Composition;
using System.Linq;
using System.Runtime.InteropServices;
using Melmevo.Core;
using Melmevo.Utilities;
using Melmevo.VBox.Setup.Properties;

namespace Melmevo.VBox.Setup
{
    [MelmevoModule(UnitType = new short[] { 0x000028AA })]
    public partial class ViewModel : MelmevoModule
    {
        // The EEPROM image being edited. Every settings property and every channel change handler
        // dereferences its eeprom field, so it must be set before the constructor body or any
        // getter runs.
        private Model model;
        // Snapshot taken by BeginEdit and restored by CancelEdit; EndEdit replaces it with a model
        // built from an empty array.
        private Model backupModel;
        // Built by CreateChannels. A channel's position in this list is the EEPROM slot index its
        // change handler writes to, so the order must match slot order.
        private ObservableCollection<ExternalModuleChannelDefinition> channels;
        private ExternalModuleChannelDefinition selectedChannel;

        [ImportingConstructor]
        public ViewModel([Import("ModuleSetup")] ModuleSetup moduleSetup)
                : base(moduleSetup, System.Reflection.Assembly.GetExecutingAssembly())
        {
            // CreateChannels and the version test below both read this.model, so the unit's EEPROM
            // data must already be loaded at this point.
            this.CreateChannels();
            // On units at version 2.0.628 or later whose OperationMode byte is not a Mim01Modes
            // value, the unit is switched to mode 1 (MiniInputModule) before the page is used.
            if (Version.CompareTo(new Version(2, 0, 628)) >= 0 && !Enum.IsDefined(typeof(Mim01Modes), (int)this.model.eeprom.OperationMode))
            {
                // The local OperationMode changes only when both the upload and the EEPROM reload
                // report success. On failure the undefined byte stays, and MelmevoMode keeps
                // showing its MiniInputModule fallback.
                if (this.Port.UploadToUnit_StandardProtocol(0x0000084E, new List<byte> { 0x01 }, true))
                {
                    if (this.Port.ReloadEEPROM_StandardProtocol())
                    {
                        this.model.eeprom.OperationMode = 0x01;
                    }
                }
            }
        }

        public override Version Version
        {
            get
            {
                // Parsed from the version string inside the EEPROM image, so it follows whatever
                // image this.model currently holds.
                return this.GetVersion(this.model.eeprom.EepromVersionString);
            }
        }

        public ReadOnlyCollection<DefaultBaudRate> AvailableBaudRates
        {
            get
            {
                // A new read-only list is built on every read; the four rates run from fastest to
                // slowest.
                return new ReadOnlyCollection<DefaultBaudRate>(new List<DefaultBaudRate>
                                                                   {
                                                                       DefaultBaudRate.BitsPerSecond1000,
                                                                       DefaultBaudRate.BitsPerSecond500,
                                                                       DefaultBaudRate.BitsPerSecond250,
                                                                       DefaultBaudRate.BitsPerSecond125,
                                                                   });
            }
        }

        public CANModes OutputMode
        {
            get
            {
                // An undefined Mode byte is shown as Data3, but the stored byte is not altered
                // until this property is set.
                if (!Enum.IsDefined(typeof(CANModes), (int)this.model.eeprom.VBoxCanSettings.Mode))
                {
                    return CANModes.Data3;
                }

                return (CANModes)this.model.eeprom.VBoxCanSettings.Mode;
            }

            set
            {
                this.model.eeprom.VBoxCanSettings.Mode = (byte)value;
                this.RaisePropertyChanged("OutputMode");
                // SupportsMelmevoMode depends on OutputMode, so the UI is told that it changed
                // too.
                this.RaisePropertyChanged("SupportsMelmevoMode");
            }
        }

        public bool SupportsMelmevoMode
        {
            get
            {
                // True only for Data3 output on version 2.0.628 or later; the negated "< 0" test
                // is the same threshold the constructor uses.
                return this.OutputMode == CANModes.Data3 && !(this.Version.CompareTo(new Version(2, 0, 628)) < 0);
            }
        }

        public Mim01Modes MelmevoMode
        {
            get
            {
                if (this.SupportsMelmevoMode)
                {
                    // Covers a supported unit whose stored byte is still undefined, for example
                    // when the constructor's upload failed.
                    if (!Enum.IsDefined(typeof(Mim01Modes), (int)this.model.eeprom.OperationMode))
                    {
                        return Mim01Modes.MiniInputModule;
                    }

                    return (Mim01Modes)this.model.eeprom.OperationMode;
                }

                return Mim01Modes.MiniInputModule;
            }

            set
            {
                // When the mode is unsupported the assignment is dropped and no change is raised,
                // so a binding keeps showing MiniInputModule.
                if (this.SupportsMelmevoMode)
                {
                    this.model.eeprom.OperationMode = (byte)value;
                    this.RaisePropertyChanged("MelmevoMode");
                }
            }
        }

        public DefaultBaudRate BaudRate
        {
            get
            {
                // Baud is stored as a ushort. Values outside DefaultBaudRate are shown as 500
                // while the stored value stays as it is.
                if (!Enum.IsDefined(typeof(DefaultBaudRate), (int)this.model.eeprom.VBoxCanSettings.Baud))
                {
                    return DefaultBaudRate.BitsPerSecond500;
                }

                return (DefaultBaudRate)this.model.eeprom.VBoxCanSettings.Baud;
            }

            set
            {
                this.model.eeprom.VBoxCanSettings.Baud = (ushort)value;
                this.RaisePropertyChanged("BaudRate");
            }
        }

        public uint ConversionIdentifier
        {
            get
            {
                return this.model.eeprom.VBoxCanSettings.ConversionIdentifier;
            }

            set
            {
                this.model.eeprom.VBoxCanSettings.ConversionIdentifier = value;
                this.RaisePropertyChanged("ConversionIdentifier");
                // The clamp runs later on the UI dispatcher, not inline, so an out-of-range value
                // is first stored and announced, then corrected. Example: setting 0x20000000
                // stores it; the queued check then assigns 0x1FFFFFFF through this setter; that
                // queues a second check, which finds the value in range and stops. 0x1FFFFFFF is
                // the largest 29-bit CAN identifier.
                CheckValue c = () =>
                                   {
                                       if (this.model.eeprom.VBoxCanSettings.ConversionIdentifier > 0x1FFFFFFF)
                                       {
                                           this.ConversionIdentifier = 0x1FFFFFFF;
                                       }
                                   };
                this.UiDispatcher.BeginInvoke(c);
            }
        }

        public ushort TimerMilliSeconds
        {
            get
            {
                return this.model.eeprom.VBoxCanSettings.Timer;
            }

            set
            {
                this.model.eeprom.VBoxCanSettings.Timer = value;
                this.RaisePropertyChanged("TimerMilliSeconds");
            }
        }

        public bool UseExtendedIdentifiers
        {
            get
            {
                // Any nonzero byte reads as true, while the setter only ever writes 255 or 0.
                return this.model.eeprom.VBoxCanSettings.ExtendedIdents != (byte)0;
            }

            set
            {
                this.model.eeprom.VBoxCanSettings.ExtendedIdents = value ? (byte)255 : (byte)0;
                this.RaisePropertyChanged("UseExtendedIdentifiers");
                // channels is null until CreateChannels has run, so the loop is skipped then.
                // Otherwise each channel's IsExtended is kept equal to this flag.
                if (this.channels != null)
                {
                    foreach (var item in this.channels)
                    {
                        item.IsExtended = value;
                    }
                }
            }
        }

        public CanModuleDataType DataFormat
        {
            get
            {
                // Byte 2 of ModuleData holds the data format; undefined values are shown as Units.
                if (!Enum.IsDefined(typeof(CanModuleDataType), (int)this.model.eeprom.ModuleData[2]))
                {
                    return CanModuleDataType.Units;
                }

                return (CanModuleDataType)this.model.eeprom.ModuleData[2];
            }

            set
            {
                this.model.eeprom.ModuleData[2] = (byte)value;
                this.RaisePropertyChanged("DataFormat");
            }
        }

        public bool IsPacked
        {
            get
            {
                return this.model.eeprom.IsPacked != 0;
            }

            set
            {
                // Same 255/0 encoding as ExtendedIdents; the getter treats any nonzero byte as
                // packed.
                this.model.eeprom.IsPacked = value ? (byte)255 : (byte)0;
                this.RaisePropertyChanged("IsPacked");
            }
        }

        public ObservableCollection<ExternalModuleChannelDefinition> Channels
        {
            get
            {
                return this.channels;
            }

            set
            {
                this.channels = value;
                this.RaisePropertyChanged("Channels");
            }
        }

        public ExternalModuleChannelDefinition SelectedChannel
        {
            get
            {
                return this.selectedChannel;
            }

            set
            {
                this.selectedChannel = value;
                this.RaisePropertyChanged("SelectedChannel");
            }
        }

        public override void BeginEdit()
        {
            if (!this.IsEditing)
            {
                // The snapshot is a deep copy: the current struct is serialised to bytes and a new
                // Model is built from them. The IsEditing guard stops a second BeginEdit from
                // overwriting the snapshot with already-edited data.
                this.backupModel = new Model(StructureFunctions.StructureToByteArray(this.model.eeprom));
                this.IsEditing = true;
            }
        }

        public override void CancelEdit()
        {
            if (this.IsEditing)
            {
                this.CancelEdit<Model>(ref this.model, ref this.backupModel);
                // The channels are rebuilt after the restore, because the existing channel objects
                // still hold the edited values and are not re-read from the model.
                this.CreateChannels();
            }
        }

        public override void EndEdit()
        {
            if (this.IsEditing)
            {
                this.backupModel = new Model(new byte[0]);
                this.IsEditing = false;
            }
        }

        protected override void CreateModel(byte[] data)
        {
            this.model = new Model(data);
            // The raw bytes are also handed to the base class as its copy of the original EEPROM.
            this.CreateCopyOfOriginalEeprom(data);
        }

        public override List<byte> GetEepromDataAsByteList()
        {
            // Serialises the current struct, so every edit made through properties or channel
            // handlers is included.
            return new List<byte>(StructureFunctions.StructureToByteArray(this.model.eeprom));
        }

        protected override void SetEepromSpecialCode(List<byte> data)
        {
            //Some parts of this eeprom are setup by specifc code therefore send that code first
            if (data.Count < this.GetEepromSize())
            {
                // Data shorter than the EEPROM structure is rejected before any bytes are read
                // from the unit.
                throw new ArgumentException("SetEepromSpecialCode length of data does not match EEPROM structure");
            }

            // Each block read from the unit overwrites the same offsets in data: 65 bytes from
            // offset 1, 1 byte at 76, 1258 bytes from 868 and 4 bytes from 4088. For example,
            // response[0] of the third read lands in data[868]. Each loop runs to response.Count,
            // so bytes past a short response keep their values.
            var response = this.Port.DownloadFromUnit_StandardProtocol(1, 65);
            for (var i = 0; i < response.Count; i++)
            {
                data[1 + i] = response[i];
            }

            response = this.Port.DownloadFromUnit_StandardProtocol(76, 1);
            for (var i = 0; i < response.Count; i++)
            {
                data[76 + i] = response[i];
            }

            response = this.Port.DownloadFromUnit_StandardProtocol(868, 1258);
            for (var i = 0; i < response.Count; i++)
            {
                data[868 + i] = response[i];
            }

            response = this.Port.DownloadFromUnit_StandardProtocol(4088, 4);
            for (var i = 0; i < response.Count; i++)
            {
                data[4088 + i] = response[i];
            }
        }

        protected override int GetEepromSize()
        {
            // Marshal.SizeOf gives the struct's marshalled size, which is the length of the EEPROM
            // image in bytes.
            return Marshal.SizeOf(this.model.eeprom);
        }

        protected override void ExecuteSaveSettings(object param)
        {
            // The file records unit type, sub type, version and serial number next to the
            // serialised EEPROM image; the save result is passed to OnSettingsSaved.
            this.OnSettingsSaved(FileRoutines.Win.MelmevoSettingsFiles.Save(
                this.UnitType,
                this.SubType,
                this.Version,
                this.SerialNumber,
                this.GetEepromDataAsByteList().ToArray()));
        }

        protected override void ExecuteLoadSettings(object param)
        {
            // CreateChannels is passed as the callback that rebuilds the channel list from the
            // newly loaded model.
            this.LoadStandAloneModuleSettings(this.CreateChannels, true, this.SubType);
        }

        private void CreateChannels()
        {
            var items = new List<ExternalModuleChannelDefinition>();

            // possibleUnits carries over between passes: null for slots 0-7, the temperature list
            // for 8 and 9, null again from 10 (so 11 inherits null), and the RPM list for 12.
            List<string> possibleUnits = null;
            var useOffset = false;
            var forceScaleOffset = false;

            for (short beginChannel = 0; beginChannel < this.model.eeprom.CanChannelInformation.Length; beginChannel++)
            {
                if (beginChannel == 8 || beginChannel == 9)
                {
                    possibleUnits = new List<string>
                    {
                        MIM01Resources.DegreesCelsius,
                        MIM01Resources.DegreesFahrenheit,
                        MIM01Resources.DegreesKelvin,
                    };
                    // Only the two temperature slots enable offset editing and forced
                    // scale/offset; every other slot clears both flags.
                    useOffset = true;
                    forceScaleOffset = true;
                }
                else
                {
                    useOffset = false;
                    forceScaleOffset = false;

                    if (beginChannel == 10)
                    {
                        possibleUnits = null;
                    }
                    else if (beginChannel == 12)
                    {
                        possibleUnits = new List<string>
                        {
                            MIM01Resources.Rpm,
                        };
                    }
                }

                // Slots 0-9 use the base channel type. Slots 0-7 pass false for every unit, scale
                // and offset flag, while 8 and 9 pass true, following possibleUnits and useOffset.
                if (beginChannel < 10)
                {
                    items.Add(new ExternalModuleChannelDefinition(
                        this.model.eeprom.CanChannelInformation[beginChannel].Name.Data,
                        false,
                        this.model.eeprom.CanChannelInformation[beginChannel].Units.Data,
                        possibleUnits != null,
                        this.model.eeprom.CanChannelInformation[beginChannel].ScaleOffset.Scale,
                        useOffset,
                        this.model.eeprom.CanChannelInformation[beginChannel].ScaleOffset.Offset,
                        useOffset,
                        this.model.eeprom.CanSlotConfiguration[beginChannel].ResponseIdentifier,
                        this.model.eeprom.CanSlotConfiguration[beginChannel].RequestIdentifier,
                        this.UseExtendedIdentifiers,
                        this.UiDispatcher,
                        possibleUnits,
                        forceScaleOffset));
                }
                else if (beginChannel == 10 || beginChannel == 11)
                {
                    // Slot 10 offers Frequency, VehicleSpeed and DigitalLevel; slot 11 offers only
                    // the first two.
                    var possibleModes = beginChannel != 10
                                            ? new List<Mim01DigitalIoMode>
                                                         {
                                                             Mim01DigitalIoMode.Frequency,
                                                             Mim01DigitalIoMode.VehicleSpeed,
                                                         }
                                            : new List<Mim01DigitalIoMode>
                                                         {
                                                             Mim01DigitalIoMode.Frequency,
                                                             Mim01DigitalIoMode.VehicleSpeed,
                                                             Mim01DigitalIoMode.DigitalLevel,
                                                         };

                    // Edge is read from ExtraInfo[1] and mode from ExtraInfo[0], falling back to
                    // Descending and Frequency when the stored value is undefined. The change
                    // handler writes both back to the same entries.
                    items.Add(new Mim01DigitalInputChannelDefinition(
                        this.model.eeprom.CanChannelInformation[beginChannel].Name.Data,
                        false,
                        this.model.eeprom.CanChannelInformation[beginChannel].Units.Data,
                        possibleUnits != null,
                        this.model.eeprom.CanChannelInformation[beginChannel].ScaleOffset.Scale,
                        possibleUnits != null,
                        this.model.eeprom.CanChannelInformation[beginChannel].ScaleOffset.Offset,
                        possibleUnits != null,
                        this.model.eeprom.CanSlotConfiguration[beginChannel].ResponseIdentifier,
                        this.model.eeprom.CanSlotConfiguration[beginChannel].RequestIdentifier,
                        this.UseExtendedIdentifiers,
                        !Enum.IsDefined(typeof(Edge), (int)this.model.eeprom.CanChannelInformation[beginChannel].Information.ExtraInfo[1])
                            ? Edge.Descending
                            : (Edge)this.model.eeprom.CanChannelInformation[beginChannel].Information.ExtraInfo[1],
                        !Enum.IsDefined(typeof(Mim01DigitalIoMode), (int)this.model.eeprom.CanChannelInformation[beginChannel].Information.ExtraInfo[0])
                            ? Mim01DigitalIoMode.Frequency
                            : (Mim01DigitalIoMode)this.model.eeprom.CanChannelInformation[beginChannel].Information.ExtraInfo[0],
                        possibleModes,
                        this.UiDispatcher,
                        possibleUnits));
                }
                else if (beginChannel == 12)
                {
                    // ExtraInfo[2] carries the pulses-per-revolution count, which the handler
                    // writes back there. The flags are true here because possibleUnits holds the
                    // RPM list; slots past 12, if any, get no item.
                    items.Add(new Mim01RpmChannelDefinition(
                        this.model.eeprom.CanChannelInformation[beginChannel].Name.Data,
                        false,
                        this.model.eeprom.CanChannelInformation[beginChannel].Units.Data,
                        possibleUnits != null,
                        this.model.eeprom.CanChannelInformation[beginChannel].ScaleOffset.Scale,
                        possibleUnits != null,
                        this.model.eeprom.CanChannelInformation[beginChannel].ScaleOffset.Offset,
                        possibleUnits != null,
                        this.model.eeprom.CanSlotConfiguration[beginChannel].ResponseIdentifier,
                        this.model.eeprom.CanSlotConfiguration[beginChannel].RequestIdentifier,
                        this.UseExtendedIdentifiers,
                        !Enum.IsDefined(typeof(Edge), (int)this.model.eeprom.CanChannelInformation[beginChannel].Information.ExtraInfo[1])
                            ? Edge.Descending
                            : (Edge)this.model.eeprom.CanChannelInformation[beginChannel].Information.ExtraInfo[1],
                        this.model.eeprom.CanChannelInformation[beginChannel].Information.ExtraInfo[2],
                        this.UiDispatcher,
                        possibleUnits));
                }
            }

            foreach (var item in items)
            {
                // On any property change the handler copies the whole channel back into its slot,
                // not just the changed field. It finds the slot with IndexOf on this.channels,
                // which is only assigned at the end of this method, so it relies on list position
                // equalling slot index.
                item.PropertyChanged += (s, e) =>
                {
                    var itemIndex = this.channels.IndexOf((ExternalModuleChannelDefinition)s);
                    if (itemIndex < this.model.eeprom.CanChannelInformation.Length)
                    {
                        // Every channel is cast to ExternalModuleChannelStandardDefinition for
                        // name, units, scale and offset; scale and offset are narrowed to float to
                        // fit the EEPROM fields.
                        this.model.eeprom.CanChannelInformation[itemIndex].Name.Data = ((ExternalModuleChannelStandardDefinition)this.channels[itemIndex]).Name;
                        this.model.eeprom.CanChannelInformation[itemIndex].Units.Data = ((ExternalModuleChannelStandardDefinition)this.channels[itemIndex]).Units;
                        this.model.eeprom.CanChannelInformation[itemIndex].ScaleOffset.Scale = (float)((ExternalModuleChannelStandardDefinition)this.channels[itemIndex]).Scale;
                        this.model.eeprom.CanChannelInformation[itemIndex].ScaleOffset.Offset = (float)((ExternalModuleChannelStandardDefinition)this.channels[itemIndex]).Offset;
                        this.model.eeprom.CanSlotConfiguration[itemIndex].RequestIdentifier = this.channels[itemIndex].RequestIdentifier.Value;
                        this.model.eeprom.CanSlotConfiguration[itemIndex].ResponseIdentifier = this.channels[itemIndex].ResponseIdentifier.Value;
                    }

                    if (itemIndex == 10 || itemIndex == 11)
                    {
                        this.model.eeprom.CanChannelInformation[itemIndex].Information.ExtraInfo[0] = (ushort)((Mim01DigitalInputChannelDefinition)this.channels[itemIndex]).Mode;
                        this.model.eeprom.CanChannelInformation[itemIndex].Information.ExtraInfo[1] = (ushort)((Mim01DigitalInputChannelDefinition)this.channels[itemIndex]).EdgeDetection;
                    }

                    if (itemIndex == 12)
                    {
                        this.model.eeprom.CanChannelInformation[itemIndex].Information.ExtraInfo[1] = (ushort)((Mim01RpmChannelDefinition)this.channels[itemIndex]).EdgeDetection;
                        this.model.eeprom.CanChannelInformation[itemIndex].Information.ExtraInfo[2] = ((Mim01RpmChannelDefinition)this.channels[itemIndex]).PulsesPerRevolution;
                    }

                    //Update the scale/offset if the units have been changed.
                    if (string.Equals(e.PropertyName, "Units"))
                    {
                        // A units change resets scale and offset. A slot below 8 whose new unit is
                        // not Volts falls into the next branch, so temperature units reset it too:
                        // slot 3 set to DegreesCelsius gets scale 1 and offset 0. Units matching
                        // none of the strings leave scale and offset unchanged, and slots 10 and
                        // 11 are never reset.
                        if (itemIndex < 8 && string.Equals(((ExternalModuleChannelStandardDefinition)this.channels[itemIndex]).Units, MIM01Resources.Volts, StringComparison.OrdinalIgnoreCase))
                        {
                            ((ExternalModuleChannelStandardDefinition)this.channels[itemIndex]).Scale = 1;
                            ((ExternalModuleChannelStandardDefinition)this.channels[itemIndex]).Offset = 0;
                        }
                        else if (itemIndex < 10)
                        {
                            if (string.Equals(((ExternalModuleChannelStandardDefinition)this.channels[itemIndex]).Units, MIM01Resources.DegreesCelsius, StringComparison.OrdinalIgnoreCase))
                            {
                                ((ExternalModuleChannelStandardDefinition)this.channels[itemIndex]).Scale = 1;
                                ((ExternalModuleChannelStandardDefinition)this.channels[itemIndex]).Offset = 0;
                            }

                            // Fahrenheit uses the fixed non-unit scale and offset below; Kelvin
                            // keeps scale 1 with its own offset.
                            if (string.Equals(((ExternalModuleChannelStandardDefinition)this.channels[itemIndex]).Units, MIM01Resources.DegreesFahrenheit, StringComparison.OrdinalIgnoreCase))
                            {
                                ((ExternalModuleChannelStandardDefinition)this.channels[itemIndex]).Scale = 1.7992759943008423F;
                                ((ExternalModuleChannelStandardDefinition)this.channels[itemIndex]).Offset = 32.072357177734375F;
                            }

                            if (string.Equals(((ExternalModuleChannelStandardDefinition)this.channels[itemIndex]).Units, MIM01Resources.DegreesKelvin, StringComparison.OrdinalIgnoreCase))
                            {
                                ((ExternalModuleChannelStandardDefinition)this.channels[itemIndex]).Scale = 1;
                                ((ExternalModuleChannelStandardDefinition)this.channels[itemIndex]).Offset = 273.1499938964844F;
                            }
                        }
                        else if (itemIndex == 12 && string.Equals(((ExternalModuleChannelStandardDefinition)this.channels[itemIndex]).Units, MIM01Resources.Rpm, StringComparison.OrdinalIgnoreCase))
                        {
                            ((ExternalModuleChannelStandardDefinition)this.channels[itemIndex]).Scale = 1;
                            ((ExternalModuleChannelStandardDefinition)this.channels[itemIndex]).Offset = 0;
                        }
                    }
                };
            }

            // Assigning through the property raises Channels, so bindings switch to the new list;
            // the previous channel objects and their handlers are dropped with it.
            this.Channels = new ObservableCollection<ExternalModuleChannelDefinition>(items);
        }

        // Gives the clamp lambda in ConversionIdentifier a concrete delegate type, so it can be
        // passed to UiDispatcher.BeginInvoke.
        private delegate void CheckValue();
    }
}
