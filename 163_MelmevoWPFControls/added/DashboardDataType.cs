using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.Serialization;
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

        /// <summary>Takes new units and rebuilds the caption.</summary>
        public void RefreshCaption(string units, ParameterUnitType unitType)
        {
            Units = units;
            UnitType = unitType;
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
