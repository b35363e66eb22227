using System;
using System.Collections.Generic;
using System.Linq;
using Melmevo.Core;
using Melmevo.Utilities;

namespace Melmevo.VBox.Setup
{
    /// <summary>
    /// A channel of an external CAN module (ADC, IMU, speed sensor, VCI, ...): its name, units,
    /// scale and offset, whether it is logged and sent over serial, the module-specific extra
    /// words, and the values as last read from the module (the "old" values) so that only what
    /// the user changed is written back. Its live value is shown while it is requested.
    /// </summary>
    public abstract partial class CanModuleChannel : BasePropertyChanged, ICloneable, ILiveData
    {
        /// <summary>The module-specific words a channel carries.</summary>
        public const int ExtraInformationLength = 8;

        private string name;
        private string units;
        private double scale = 1;
        private double offset;
        private bool isBeingLogged;
        private bool isBeingSentOverSerial;
        private bool isBeingUsedByOutputConfigure;
        private bool isLiveDataRequired;
        private double? liveData;
        private bool hasApplyChangesBeenRequested;
        private bool canEditName = true;
        private bool canEditUnits = true;
        private bool canEditScale = true;
        private bool canEditOffset = true;
        private AdvancedLoggingUsage advancedLoggingUsage;
        private CanPassThroughUsage canPassThroughUsage;

        /// <summary>Says whether the module lets this channel be logged.</summary>
        protected readonly Func<CanModuleChannel, bool> isLoggingEnabled;

        protected CanModuleChannel(int channelIndex, ModuleStatus status, Func<CanModuleChannel, bool> isLoggingEnabled, List<string> availableUnits = null)
        {
            ChannelIndex = channelIndex;
            ModuleStatus = status;
            this.isLoggingEnabled = isLoggingEnabled;
            AvailableUnits = availableUnits;
        }

        public int ChannelIndex { get; }

        public ModuleStatus ModuleStatus { get; }

        /// <summary>The units the user may choose from (null: free text).</summary>
        public List<string> AvailableUnits { get; }

        /// <summary>Where the channel's settings are in the unit's CAN channel table.</summary>
        public int EepromIndex { get; set; }

        /// <summary>True for the channels of the unit's internal modules.</summary>
        public bool IsInternal { get; set; }

        /// <summary>Set once the channel's settings have been read from the module.</summary>
        public bool DataRead { get; set; }

        /// <summary>Lets a setting be written although it did not change.</summary>
        public bool ForceEdit { get; set; }

        /// <summary>Whether the unit can log one more channel (asked with whether the channel is an internal module's).</summary>
        public Func<bool, bool> LogChannelLimitNotReached { get; set; } = isInternal => true;

        /// <summary>Whether the unit can send one more channel over serial (asked with whether the channel is an internal module's).</summary>
        public Func<bool, bool> SendOverSerialLimitNotReached { get; set; } = isInternal => true;

        /// <summary>Whether the unit lets this channel be logged (true when the module gave no rule).</summary>
        public bool IsLoggingEnabled => isLoggingEnabled?.Invoke(this) ?? true;

        /// <summary>The channel's status word as the module reports it.</summary>
        public short Status { get; set; }

        public string Name
        {
            get => name;
            set
            {
                name = value;
                RaisePropertyChanged();
                RaisePropertyChanged(nameof(IsModified));
            }
        }

        public string Units
        {
            get => units;
            set
            {
                units = value;
                RaisePropertyChanged();
                RaisePropertyChanged(nameof(IsModified));
            }
        }

        public double Scale
        {
            get => scale;
            set
            {
                scale = value;
                RaisePropertyChanged();
                RaisePropertyChanged(nameof(IsModified));
            }
        }

        public double Offset
        {
            get => offset;
            set
            {
                offset = value;
                RaisePropertyChanged();
                RaisePropertyChanged(nameof(IsModified));
            }
        }

        /// <summary>The name and units being typed, before they are applied.</summary>
        public string TempName { get; set; }

        public string TempUnits { get; set; }

        /// <summary>The settings as last read from or written to the module.</summary>
        public string OldName { get; private set; }

        public string OldUnits { get; private set; }

        public double? OldScale { get; private set; }

        public double? OldOffset { get; private set; }

        public short[] ExtraInformation { get; } = new short[ExtraInformationLength];

        public short[] OldExtraInformation { get; } = new short[ExtraInformationLength];

        public bool ExtraInformationHasChanged => !ExtraInformation.SequenceEqual(OldExtraInformation);

        public bool IsExtraInformationModified => ExtraInformationHasChanged;

        /// <summary>True when a setting differs from the one read from the module.</summary>
        public bool IsModified
        {
            get => !string.Equals(Name, OldName) || !string.Equals(Units, OldUnits) || Scale != (OldScale ?? Scale) || Offset != (OldOffset ?? Offset) || ExtraInformationHasChanged;
        }

        public bool HasApplyChangesBeenRequested
        {
            get => hasApplyChangesBeenRequested;
            set
            {
                hasApplyChangesBeenRequested = value;
                RaisePropertyChanged();
            }
        }

        public bool CanEditName
        {
            get => canEditName;
            set
            {
                canEditName = value;
                RaisePropertyChanged();
            }
        }

        public bool CanEditUnits
        {
            get => canEditUnits;
            set
            {
                canEditUnits = value;
                RaisePropertyChanged();
            }
        }

        public bool CanEditScale
        {
            get => canEditScale;
            set
            {
                canEditScale = value;
                RaisePropertyChanged();
            }
        }

        public bool CanEditOffset
        {
            get => canEditOffset;
            set
            {
                canEditOffset = value;
                RaisePropertyChanged();
            }
        }

        public bool IsBeingLogged
        {
            get => isBeingLogged;
            set
            {
                isBeingLogged = value;
                RaisePropertyChanged();
            }
        }

        public bool IsBeingSentOverSerial
        {
            get => isBeingSentOverSerial;
            set
            {
                isBeingSentOverSerial = value;
                RaisePropertyChanged();
            }
        }

        /// <summary>Whether logging may be switched on (the module allows it and the limit is not reached).</summary>
        public bool IsLogEnabled => IsLoggingEnabled && (IsBeingLogged || LogChannelLimitNotReached(IsInternal));

        /// <summary>Whether sending over serial may be switched on.</summary>
        public bool IsSerialEnabled => IsBeingSentOverSerial || SendOverSerialLimitNotReached(IsInternal);

        public bool IsBeingUsedByOutputConfigure
        {
            get => isBeingUsedByOutputConfigure;
            set
            {
                isBeingUsedByOutputConfigure = value;
                RaisePropertyChanged();
            }
        }

        public AdvancedLoggingUsage AdvancedLoggingUsage
        {
            get => advancedLoggingUsage;
            set
            {
                advancedLoggingUsage = value;
                RaisePropertyChanged();
            }
        }

        public CanPassThroughUsage CanPassThroughUsage
        {
            get => canPassThroughUsage;
            set
            {
                canPassThroughUsage = value;
                RaisePropertyChanged();
            }
        }

        /// <summary>Whether the channel's live value can be asked for (the module or the unit may not support it).</summary>
        public virtual bool IsLiveDataSupported { get; set; } = true;

        public bool IsLiveDataRequired
        {
            get => isLiveDataRequired;
            set
            {
                isLiveDataRequired = value;
                RaisePropertyChanged();
            }
        }

        public double? LiveData
        {
            get => liveData;
            set
            {
                liveData = value;
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Stores the module-specific words read with the channel.
        /// </summary>
        public abstract void SetExtraInformation(short[] data);

        /// <summary>Sets one extra word as read from the module (the value and its baseline).</summary>
        public void SetInitialExtraInformation(int index, short value)
        {
            ExtraInformation[index] = value;
            OldExtraInformation[index] = value;
        }

        /// <summary>Takes the current settings as those of the module (after a read or a save).</summary>
        public void SetOldValues()
        {
            OldName = Name;
            OldUnits = Units;
            OldScale = Scale;
            OldOffset = Offset;
            Array.Copy(ExtraInformation, OldExtraInformation, ExtraInformationLength);
            RaisePropertyChanged(nameof(IsModified));
            RaisePropertyChanged(nameof(IsExtraInformationModified));
        }

        /// <summary>Takes the part of the settings just written to the module as its baseline.</summary>
        public void SetDataOnSave(CanModuleConfigBits configBits)
        {
            switch (configBits)
            {
                case CanModuleConfigBits.Name:
                    OldName = Name;
                    break;
                case CanModuleConfigBits.Units:
                    OldUnits = Units;
                    break;
                case CanModuleConfigBits.Scale:
                    OldScale = Scale;
                    OldOffset = Offset;
                    break;
                case CanModuleConfigBits.ExtraInformation:
                case CanModuleConfigBits.ExtraInformationNonVolatile:
                    Array.Copy(ExtraInformation, OldExtraInformation, ExtraInformationLength);
                    break;
                case CanModuleConfigBits.NameUnitsExtraInfo:
                    OldName = Name;
                    OldUnits = Units;
                    Array.Copy(ExtraInformation, OldExtraInformation, ExtraInformationLength);
                    break;
            }

            RaisePropertyChanged(nameof(IsModified));
            RaisePropertyChanged(nameof(IsExtraInformationModified));
        }

        public void UpdateOldScaleOffset(double scale, double offset)
        {
            OldScale = scale;
            OldOffset = offset;
        }

        /// <summary>Drops the channel's live value and stops asking for it.</summary>
        public void ClearLiveDataRequests()
        {
            IsLiveDataRequired = false;
            LiveData = null;
        }

        /// <summary>Tells bindings that whether logging may be switched on has changed.</summary>
        public void CheckForLogEnabled()
        {
            RaisePropertyChanged(nameof(IsLogEnabled));
        }

        public void CheckForSerialEnabled()
        {
            RaisePropertyChanged(nameof(IsSerialEnabled));
        }

        /// <summary>Raises a change notification for the named property on the channel's behalf.</summary>
        public void RequestRaisePropertyChanged(string propertyName)
        {
            RaisePropertyChanged(propertyName);
        }

        public virtual object Clone() => MemberwiseClone();

        /// <summary>Copies the settings and baselines of one channel to another.</summary>
        public static void CloneData(CanModuleChannel source, CanModuleChannel destination)
        {
            destination.name = source.name;
            destination.units = source.units;
            destination.scale = source.scale;
            destination.offset = source.offset;
            destination.isBeingLogged = source.isBeingLogged;
            destination.isBeingSentOverSerial = source.isBeingSentOverSerial;
            destination.advancedLoggingUsage = source.advancedLoggingUsage;
            destination.canPassThroughUsage = source.canPassThroughUsage;
            destination.OldName = source.OldName;
            destination.OldUnits = source.OldUnits;
            destination.OldScale = source.OldScale;
            destination.OldOffset = source.OldOffset;
            destination.EepromIndex = source.EepromIndex;
            destination.IsInternal = source.IsInternal;
            Array.Copy(source.ExtraInformation, destination.ExtraInformation, ExtraInformationLength);
            Array.Copy(source.OldExtraInformation, destination.OldExtraInformation, ExtraInformationLength);
        }

        /// <summary>
        /// A temperature channel's value comes in degrees Celsius: its scale and offset follow
        /// the unit chosen (Fahrenheit: x 1.8 + 32, Kelvin: + 273.15).
        /// </summary>
        public static void SetTemperatureChannelData(CanModuleChannel channel)
        {
            if (channel.Units == TemperatureUnit.Fahrenheit.LocalisedString())
            {
                channel.Scale = 1.8;
                channel.Offset = 32;
            }
            else if (channel.Units == TemperatureUnit.Kelvin.LocalisedString())
            {
                channel.Scale = 1;
                channel.Offset = 273.15;
            }
            else
            {
                channel.Scale = 1;
                channel.Offset = 0;
            }
        }
    }
}
