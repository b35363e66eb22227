/*
 * Holds the deceleration test's start speed and its end condition, which ends the run either at an
 * end speed or after an end distance. It also gives a UI single unit-converted views over them.
 * EndConditionValue and EndConditionMaximumValue read and write the stored values through static
 * speed and distance converters, choosing one by the current EndConditionType. Every setter raises
 * change notifications for the derived properties that depend on it. OnRefreshUnits rebuilds the
 * cached list of condition labels when display units change.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using Melmevo.Core;
using Melmevo.DataSource;
using Melmevo.VBOXTestSuite.PluginBase;
using Melmevo.VBOXTestSuite.PluginBase.Settings;
using Properties = Melmevo.VBOXTestSuite.DecelerationTest.Properties;

namespace Melmevo.VBOXTestSuite.DecelerationTest
{
    [DataContract]
    public class DecelSettings : SettingsBase
    {
        #region Constructors

        /// <summary>
        /// A new instance starts at a stored start speed of 60 with a speed-based end condition;
        /// endSpeed and endDistance keep their default of 0.
        /// </summary>
        public DecelSettings() : base()
        {
            this.startSpeed = 60;
            this.EndConditionType = TestConditionType.Speed;
        }

        #endregion Constructors

        #region Public Properties

        /// <summary>
        /// The labels are built on first read and cached; OnRefreshUnits clears the cache so the
        /// next read picks up the current unit names, giving text such as the localised word for
        /// speed followed by its unit in brackets.
        /// </summary>
        public Dictionary<TestConditionType, string> EndConditionTypes
        {
            get
            {
                if (this.endConditionTypes == null)
                {
                    this.endConditionTypes = new Dictionary<TestConditionType, string>();
                    this.endConditionTypes.Add(TestConditionType.Speed, TestConditionType.Speed.LocalisedString() + " (" + FormatOptions.Instance.Speed.Units.LocalisedString() + ")");
                    this.endConditionTypes.Add(TestConditionType.Distance, TestConditionType.Distance.LocalisedString() + " (" + FormatOptions.Instance.Distance.Units.LocalisedString() + ")");
                }

                return this.endConditionTypes;
            }
        }

        /// <summary>
        /// For a speed end condition the limit is the start speed in display units, because the end
        /// speed must lie below where braking began. A distance end condition has no upper bound.
        /// </summary>
        public double EndConditionMaximumValue
        {
            get
            {
                if (this.endConditionType == TestConditionType.Speed)
                {
                    return (double)speedConverter.Convert(this.StartSpeed, null, null, null);
                }

                return double.MaxValue;
            }
        }

        /// <summary>
        /// EndConditionValue and EndConditionMaximumValue both depend on the condition type, so
        /// they are notified too; setting the same type again raises nothing.
        /// </summary>
        public TestConditionType EndConditionType
        {
            get { return this.endConditionType; }
            set
            {
                if (this.endConditionType != value)
                {
                    this.endConditionType = value;
                    OnPropertyChanged("EndConditionType");
                    OnPropertyChanged("EndConditionValue");
                    OnPropertyChanged("EndConditionMaximumValue");
                }
            }
        }

        /// <summary>
        /// Gives one editable number in display units over whichever stored value the current type
        /// selects. The getter returns 0 when the type is neither speed nor distance.
        /// </summary>
        public double EndConditionValue
        {
            get
            {
                if (this.endConditionType == TestConditionType.Distance)
                {
                    return (double)distanceConverter.Convert(this.EndDistance, null, null, null);
                }
                else if (this.endConditionType == TestConditionType.Speed)
                {
                    return (double)speedConverter.Convert(this.EndSpeed, null, null, null);
                }

                return 0;
            }
            // Writing through EndDistance or EndSpeed fires their notifications. For example, with
            // Speed chosen, setting 40 stores the ConvertBack result of 40 in endSpeed and leaves
            // endDistance unchanged. A value set under any other type is dropped.
            set
            {
                if (this.endConditionType == TestConditionType.Distance)
                {
                    this.EndDistance = (double)distanceConverter.ConvertBack(value, null, null, null);
                }
                else if (this.endConditionType == TestConditionType.Speed)
                {
                    this.EndSpeed = (double)speedConverter.ConvertBack(value, null, null, null);
                }
            }
        }

        public double EndDistance
        {
            get { return this.endDistance; }
            // Notifies even when the value is unchanged, and also re-notifies EndConditionValue,
            // which may be showing this distance.
            set
            {
                this.endDistance = value;
                OnPropertyChanged("EndDistance");
                OnPropertyChanged("EndConditionValue");
            }
        }

        public double EndSpeed
        {
            get { return this.endSpeed; }
            set
            {
                this.endSpeed = value;
                OnPropertyChanged("EndSpeed");
                OnPropertyChanged("EndConditionValue");
            }
        }

        /// <summary>
        /// EndConditionMaximumValue is derived from the start speed, so it is re-notified whenever
        /// the start speed is set.
        /// </summary>
        public double StartSpeed
        {
            get { return this.startSpeed; }
            set
            {
                this.startSpeed = value;
                OnPropertyChanged("StartSpeed");
                OnPropertyChanged("EndConditionMaximumValue");
            }
        }

        protected override HeadingTitle HeadingWithParameters
        {
            // Fills a two-parameter heading template: the start speed plus either the end speed or
            // the end distance. The stored, unconverted values are passed along with their unit
            // type. Any other condition type yields null.
            get
            {
                if (this.endConditionType == TestConditionType.Speed)
                {
                    return new HeadingTitle(Properties.Resources.TestHeading1, new List<HeadingTitle.TitleElemment>()
                    {
                        new HeadingTitle.TitleElemment() { UnitType = ParameterUnitType.Speed, Value = this.startSpeed },
                        new HeadingTitle.TitleElemment() { UnitType = ParameterUnitType.Speed, Value = this.endSpeed }
                    });
                }
                else if (this.endConditionType == TestConditionType.Distance)
                {
                    return new HeadingTitle(Properties.Resources.TestHeading2, new List<HeadingTitle.TitleElemment>()
                    {
                        new HeadingTitle.TitleElemment() { UnitType = ParameterUnitType.Speed, Value = this.startSpeed },
                        new HeadingTitle.TitleElemment() { UnitType = ParameterUnitType.Distance, Value = this.endDistance }
                    });
                }

                return null;
            }
        }

        #endregion Public Properties

        #region Protected Methods

        /// <summary>
        /// The cached labels embed unit names, so they are discarded here and rebuilt on the next
        /// read; re-raising EndConditionType lets bound selectors refresh against the new list.
        /// </summary>
        protected override void OnRefreshUnits()
        {
            base.OnRefreshUnits();
            this.endConditionTypes = null;
            OnPropertyChanged("EndConditionTypes");
            this.OnPropertyChanged("EndConditionType");
        }

        #endregion Protected Methods

        #region Private Fields
        /// <summary>
        /// Static converters are shared by all instances and are called with null parameter, type
        /// and culture arguments.
        /// </summary>
        private static SpeedUnitConverter speedConverter = new SpeedUnitConverter();
        private static DistanceUnitConverter distanceConverter = new DistanceUnitConverter();

        /// <summary>
        /// Only these four fields are data members; the label cache is not, so after loading it is
        /// null and is rebuilt lazily.
        /// </summary>
        [DataMember]
        private TestConditionType endConditionType;
        [DataMember]
        private double endDistance;
        [DataMember]
        private double endSpeed;
        [DataMember]
        private double startSpeed;

        private Dictionary<TestConditionType, string> endConditionTypes;

        #endregion Private Fields
    }
}
