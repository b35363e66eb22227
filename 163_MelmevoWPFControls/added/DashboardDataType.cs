using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.Serialization;
using System.Windows.Input;
using Melmevo.Core;
using Melmevo.DataSource;
using Melmevo.Utilities;
using Melmevo.WPF.Utilities;

namespace Melmevo.WPF.Controls
{
    /// <summary>
    /// What a dashboard gauge shows and how: the channel (Key, GroupId), its caption and units,
    /// the gauge mode, its place and size on the dashboard, and the settings the user can edit
    /// (smoothing, decimal places, alert). The settings dialog snapshots the editable settings,
    /// then commits them or rolls them back.
    /// </summary>
    [DataContract]
    public class DashboardDataType : INotifyPropertyChanged
    {
        private DashboardDataMode mode;
        private string secondaryChannelKey;
        private string caption;
        private int smoothLevel;
        private int decimalPlaces = 2;
        private AlertCondition alertCondition;
        private double alertValue;
        private double alertValue2;
        private (int smoothLevel, int decimalPlaces, AlertCondition alertCondition, double alertValue, double alertValue2) snapShot;

        public DashboardDataType(string key, string name, int groupId = 0)
        {
            Key = key;
            Name = name;
            GroupId = groupId;
            caption = name;
        }

        /// <summary>A channel's gauge; a time gauge shows the UTC time, a distance gauge the distance travelled.</summary>
        public DashboardDataType(string key, string name, bool isTime = false, bool isDistance = false)
            : this(key, name, 0)
        {
            IsUtcTime = isTime;
            IsDistance = isDistance;
        }

        /// <summary>
        /// A channel's gauge of a unit kind. A zero-start gauge's scale begins at zero; a gauge that is
        /// not numeric shows its value as text.
        /// </summary>
        public DashboardDataType(string key, string name, bool isZeroStart, ParameterUnitType unitType, bool isNumeric = true, int groupId = 0)
            : this(key, name, groupId)
        {
            IsZeroStart = isZeroStart;
            UnitType = unitType;
            IsNumeric = isNumeric;
        }

        /// <summary>A gauge the plug-in defines, with a caption and tool tip from its resources.</summary>
        public DashboardDataType(string key, ResourceMapper caption, ResourceMapper toolTip, bool isWholeNumber, ParameterUnitType unitType, bool isNumeric = true, int groupId = 0)
            : this(key, caption?.Text, isWholeNumber, unitType, isNumeric, groupId)
        {
            IsWholeNumber = isWholeNumber;
            CaptionMapper = caption;
            ToolTip = toolTip;
        }

        /// <summary>A gauge the plug-in defines with a caption of its own (e.g. a result column's) and a tool tip from its resources.</summary>
        public DashboardDataType(string key, string caption, ResourceMapper toolTip, bool isWholeNumber, ParameterUnitType unitType, bool isNumeric = true, int groupId = 0)
            : this(key, caption, isWholeNumber, unitType, isNumeric, groupId)
        {
            IsWholeNumber = isWholeNumber;
            ToolTip = toolTip;
        }

        public DashboardDataType(string key, ResourceMapper caption, ResourceMapper toolTip, bool isWholeNumber, bool isNumeric)
            : this(key, caption, toolTip, isWholeNumber, ParameterUnitType.None, isNumeric)
        {
        }

        /// <summary>Raised when the gauge is taken off the dashboard.</summary>
        public event EventHandler Closed;

        /// <summary>Raised when the gauge is changed to show another channel (see ModifyDataType).</summary>
        public event EventHandler DataTypeChanged;

        /// <summary>Raised when the second channel of a two-channel gauge changes.</summary>
        public event EventHandler SecondaryChannelChanged;

        /// <summary>Raised when the smoothing level changes.</summary>
        public event EventHandler SmoothLevelChanged;

        public event PropertyChangedEventHandler PropertyChanged;

        [DataMember]
        public string Key { get; set; }

        [DataMember]
        public int GroupId { get; set; }

        /// <summary>The key its data arrives under (see GaugeChannelSelection.UniqueKey).</summary>
        public string UniqueKey => GroupId <= 1 ? Key : Key + GroupId;

        /// <summary>The channel name, without units.</summary>
        [DataMember]
        public string Name { get; set; }

        [DataMember]
        public string Units { get; set; }

        [DataMember]
        public ParameterUnitType UnitType { get; set; }

        /// <summary>The name with its units, e.g. "Speed (km/h)".</summary>
        public string Caption
        {
            get => caption;
            private set
            {
                if (caption != value)
                {
                    caption = value;
                    PropertyChanged.Raise(this, nameof(Caption));
                }
            }
        }

        [DataMember]
        public DashboardDataMode Mode
        {
            get => mode;
            set
            {
                if (mode != value)
                {
                    mode = value;
                    PropertyChanged.Raise(this, nameof(Mode));
                }
            }
        }

        /// <summary>The channels of a multi-channel gauge; null for a single-channel one.</summary>
        [DataMember]
        public List<GaugeChannelSelection> MultiChannelSelection { get; set; }

        [DataMember]
        public double AbsoluteLeft { get; set; }

        [DataMember]
        public double AbsoluteTop { get; set; }

        [DataMember]
        public double AbsoluteWidth { get; set; }

        [DataMember]
        public double AbsoluteHeight { get; set; }

        /// <summary>Place and size as fractions of the dashboard, used once when the gauge is first laid out (0 = unused).</summary>
        [DataMember]
        public double InitialLeftRatio { get; set; }

        [DataMember]
        public double InitialTopRatio { get; set; }

        [DataMember]
        public double InitialWidthRatio { get; set; }

        [DataMember]
        public double InitialHeightRatio { get; set; }

        public double? TargetRangeStartVal { get; set; }

        public double? TargetRangeEndVal { get; set; }

        public bool IsWholeNumber { get; set; }

        public bool IsUtcTime { get; set; }

        public bool IsLocation { get; set; }

        public bool CanApplySmoothing { get; set; } = true;

        [DataMember]
        public int SmoothLevel
        {
            get => smoothLevel;
            set
            {
                if (smoothLevel != value)
                {
                    smoothLevel = value;
                    PropertyChanged.Raise(this, nameof(SmoothLevel));
                    SmoothLevelChanged?.Invoke(this, EventArgs.Empty);
                }
            }
        }

        [DataMember]
        public int DecimalPlaces
        {
            get => decimalPlaces;
            set
            {
                if (decimalPlaces != value)
                {
                    decimalPlaces = value;
                    PropertyChanged.Raise(this, nameof(DecimalPlaces));
                }
            }
        }

        [DataMember]
        public AlertCondition AlertCondition
        {
            get => alertCondition;
            set
            {
                if (alertCondition != value)
                {
                    alertCondition = value;
                    PropertyChanged.Raise(this, nameof(AlertCondition));
                    PropertyChanged.Raise(this, nameof(AlertValue2Caption));
                }
            }
        }

        [DataMember]
        public double AlertValue
        {
            get => alertValue;
            set
            {
                if (alertValue != value)
                {
                    alertValue = value;
                    PropertyChanged.Raise(this, nameof(AlertValue));
                }
            }
        }

        [DataMember]
        public double AlertValue2
        {
            get => alertValue2;
            set
            {
                if (alertValue2 != value)
                {
                    alertValue2 = value;
                    PropertyChanged.Raise(this, nameof(AlertValue2));
                }
            }
        }

        /// <summary>The label of the first alert value; "Value" for a single limit, the lower one for a range.</summary>
        public string AlertValueCaption => IsRange ? "From" : "Value";

        /// <summary>The label of the second alert value; null (hidden) unless the condition is a range.</summary>
        public string AlertValue2Caption => IsRange ? "To" : null;

        /// <summary>The caption as the plug-in's resources give it (null for a channel's own name).</summary>
        public ResourceMapper CaptionMapper { get; private set; }

        public ResourceMapper ToolTip { get; private set; }

        /// <summary>The name without units.</summary>
        public string CaptionWithoutUnits => Name;

        /// <summary>The modes the user may choose between for this gauge.</summary>
        [DataMember]
        public DashboardDataMode AvailableModes { get; set; }

        /// <summary>The group the gauge is listed under in the add-gauge menu.</summary>
        [DataMember]
        public string Category { get; set; }

        /// <summary>The image shown beside the gauge in the add-gauge menu.</summary>
        public string Icon { get; set; }

        public bool IsZeroStart { get; set; }

        public bool IsDistance { get; set; }

        public bool IsNumeric { get; set; } = true;

        /// <summary>True until the gauge is first laid out on the dashboard.</summary>
        public bool JustAdded { get; set; }

        /// <summary>The command that opens the gauge's settings.</summary>
        public ICommand SettingsCommand { get; set; }

        /// <summary>The colours given to the channels of a multi-channel gauge.</summary>
        public DefaultColourProvider ColorProvider { get; } = new DefaultColourProvider();

        /// <summary>The second channel of a two-channel gauge (e.g. longitude beside latitude); null for none.</summary>
        [DataMember]
        public string SecondaryChannelKey
        {
            get => secondaryChannelKey;
            set
            {
                if (secondaryChannelKey != value)
                {
                    secondaryChannelKey = value;
                    PropertyChanged.Raise(this, nameof(SecondaryChannelKey));
                    SecondaryChannelChanged?.Invoke(this, EventArgs.Empty);
                }
            }
        }

        [DataMember]
        public int SecondaryChannelGroupId { get; set; }

        /// <summary>The parameters of the gauge itself, as last committed in the settings dialog.</summary>
        public List<SettingParameter> SettingParameters { get; set; }

        private bool IsRange => alertCondition == AlertCondition.Between || alertCondition == AlertCondition.NotBetween;

        /// <summary>
        /// The value as shown: whole for a whole-number channel, else to DecimalPlaces places.
        /// </summary>
        public double RoundValueToCorrectPrecision(double value)
        {
            return Math.Round(value, IsWholeNumber ? 0 : Math.Max(0, Math.Min(15, DecimalPlaces)));
        }

        /// <summary>Rebuilds the caption from the name and the current units.</summary>
        public void RefreshCaption()
        {
            Caption = string.IsNullOrEmpty(Units) ? Name : Name + " (" + Units + ")";
        }

        /// <summary>Takes the channel's name anew (after the language changes) and rebuilds the caption; a null name keeps the old one.</summary>
        public void RefreshCaption(string name)
        {
            if (name != null)
            {
                Name = name;
            }

            RefreshCaption();
        }

        /// <summary>Takes new units and rebuilds the caption.</summary>
        public void RefreshCaption(string units, ParameterUnitType unitType)
        {
            Units = units;
            UnitType = unitType;
            RefreshCaption();
        }

        /// <summary>A new gauge of the same channel, kind and look, without its place, settings or alert.</summary>
        public DashboardDataType CloneBasicInformation()
        {
            var clone = new DashboardDataType(Key, Name, GroupId);
            clone.CopyBasicInformationFrom(this);
            return clone;
        }

        /// <summary>Makes this gauge show what another shows, keeping its place on the dashboard.</summary>
        public void ModifyDataType(DashboardDataType newDataType)
        {
            Key = newDataType.Key;
            GroupId = newDataType.GroupId;
            Name = newDataType.Name;
            CopyBasicInformationFrom(newDataType);
            DataTypeChanged?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>Starts a multi-channel gauge with its first channel.</summary>
        public void InitialiseMultiSelection(GaugeChannelSelection firstSelection)
        {
            MultiChannelSelection = new List<GaugeChannelSelection> { firstSelection };
        }

        private void CopyBasicInformationFrom(DashboardDataType other)
        {
            Units = other.Units;
            UnitType = other.UnitType;
            CaptionMapper = other.CaptionMapper;
            ToolTip = other.ToolTip;
            AvailableModes = other.AvailableModes;
            Mode = other.Mode;
            Category = other.Category;
            Icon = other.Icon;
            IsWholeNumber = other.IsWholeNumber;
            IsUtcTime = other.IsUtcTime;
            IsLocation = other.IsLocation;
            IsZeroStart = other.IsZeroStart;
            IsDistance = other.IsDistance;
            IsNumeric = other.IsNumeric;
            CanApplySmoothing = other.CanApplySmoothing;
            SecondaryChannelKey = other.SecondaryChannelKey;
            SecondaryChannelGroupId = other.SecondaryChannelGroupId;
            SettingsCommand = other.SettingsCommand;
            JustAdded = other.JustAdded;
            RefreshCaption();
        }

        public void TakeSnapShotOfEditables()
        {
            snapShot = (smoothLevel, decimalPlaces, alertCondition, alertValue, alertValue2);
        }

        public void RollBack()
        {
            SmoothLevel = snapShot.smoothLevel;
            DecimalPlaces = snapShot.decimalPlaces;
            AlertCondition = snapShot.alertCondition;
            AlertValue = snapShot.alertValue;
            AlertValue2 = snapShot.alertValue2;
        }

        public void Commit()
        {
            TakeSnapShotOfEditables();
        }
    }
}
