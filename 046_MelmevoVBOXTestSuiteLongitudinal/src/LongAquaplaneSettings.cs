/*
 * Holds the settings for a longitudinal aquaplane test: a speed channel and an include flag for
 * each of four wheels, a slip threshold, and an all-wheels or any-wheel mode where one is always
 * the opposite of the other. The class is serialized as a data contract. After deserialization,
 * any include flag still null is filled in from whether that wheel's channel is set. It supplies
 * three gates that are captured in order, builds the heading from the mode and the threshold, and
 * rejects configurations with no wheel channel or no included wheel. Setters raise change
 * notifications only when the value actually changes.
 */
using Melmevo.VBOXTestSuite.PluginBase;
using Melmevo.VBOXTestSuite.PluginBase.Settings;
using System.Runtime.Serialization;
using System.Runtime;
using System.Collections.Generic;
using Melmevo.VBOXTestSuite.LongitudinalAquaplaneTest.Properties;
using System.Windows.Media;

namespace Melmevo.VBOXTestSuite.LongitudinalAquaplaneTest
{
    [DataContract]
    public class LongAquaplaneSettings : SettingsBase
    {
        #region Constants

        /// <summary>
        /// Keys for the three gates yielded by GatesToBeCaptured, in capture order; the third is
        /// the finish gate.
        /// </summary>
        internal const string Gate1Key = "StartOfTest";
        internal const string Gate2Key = "StartOfBath";
        internal const string Gate3Key = "EndOfBath";

        #endregion

        #region Private Variables

        /// <summary>
        /// Each wheel has a channel and a nullable include flag. Null means the flag was never set;
        /// the getter reads it as false until OnDeserialized or a channel assignment fills it in.
        /// </summary>
        [DataMember]
        private ChannelInfo flWheelChannel;
        [DataMember]
        private bool? includeFLWheel;

        [DataMember]
        private ChannelInfo frWheelChannel;
        [DataMember]
        private bool? includeFRWheel;

        [DataMember]
        private ChannelInfo rlWheelChannel;
        [DataMember]
        private bool? includeRLWheel;

        [DataMember]
        private ChannelInfo rrWheelChannel;
        [DataMember]
        private bool? includeRRWheel;

        /// <summary>
        /// Used only as the single parameter of the heading in this class.
        /// </summary>
        [DataMember]
        private double slipThreshold;

        /// <summary>
        /// The setters keep this pair opposite. Changing either one flips the other.
        /// </summary>
        [DataMember]
        private bool allWheels;
        [DataMember]
        private bool anyWheel;

        #endregion
        #region Public Method

        /// <summary>
        /// Starts in any-wheel mode. The field is set directly, so no notification is raised, and
        /// allWheels keeps its default of false, so the pair is already opposite.
        /// </summary>
        public LongAquaplaneSettings()
        {
            anyWheel = true;
        }

        #endregion
       
        /// <summary>
        /// Yields two line gates and then a finish gate, coloured green, blue and red. All three
        /// get the same remaining arguments.
        /// </summary>
        protected override IEnumerable<GateInfo>? GatesToBeCaptured
        {
            get
            {
                yield return new GateInfo(Gate1Key, Resources.Gate1Caption, true, Colors.Green, true,
                    GateInfo.GateType.Line, 20, null, false, null, null, false, false);


                yield return new GateInfo(Gate2Key, Resources.Gate2Caption, true, Colors.Blue, true,
                    GateInfo.GateType.Line, 20, null, false, null, null, false, false);


                yield return new GateInfo(Gate3Key, Resources.Gate3Caption, true, Colors.Red, true,
                    GateInfo.GateType.Finish, 20, null, false, null, null, false, false);
            }
        }

        /// <summary>
        /// Every gate counts as used, whatever its settings.
        /// </summary>
        protected override bool IsGateUsedInTestCondition(GateSettings gateSetting)
        {
            return true;
        }

        /// <summary>
        /// Picks Header1 in any-wheel mode and Header2 in all-wheels mode. Both templates are
        /// filled with one parameter, the slip threshold.
        /// </summary>
        protected override HeadingTitle HeadingWithParameters
        {
            get
            {
                if (AnyWheel)
                {
                    return new HeadingTitle(Resources.Header1,
                        new List<HeadingTitle.TitleElemment>
                        {
                            new HeadingTitle.TitleElemment
                            {
                                Value = SlipThreshold
                            }
                        });
                }
                else 
                {
                    return new HeadingTitle(Resources.Header2,
                        new List<HeadingTitle.TitleElemment>
                        {
                            new HeadingTitle.TitleElemment
                            {
                                Value = SlipThreshold
                            }
                        });
                }

            }
        }

        /// <summary>
        /// Returns the first failing message, or the base result when both checks pass. The channel
        /// check passes if any one of the four channels is non-null and non-empty, so setting only
        /// RR is enough. The include check then needs at least one flag true, and a null flag
        /// counts as false.
        /// </summary>
        protected override string? ValidateOnConfigurationChange()
        {
            if (this.FLWheelChannel == null || FLWheelChannel.IsEmpty)
            {
                if (this.FRWheelChannel == null || FRWheelChannel.IsEmpty)
                {
                    if (this.RLWheelChannel == null || RLWheelChannel.IsEmpty)
                    {
                        if (this.RRWheelChannel == null || RRWheelChannel.IsEmpty)
                        {
                            return Resources.WheelSpeedChannelMandatoryMessage;
                        }
                    }
                }
            }
            if (!IncludeFLWheel && !IncludeFRWheel && !IncludeRLWheel && !IncludeRRWheel)
            {
                return Resources.IncliudeValidation;
            }
            return base.ValidateOnConfigurationChange();
        }
        protected override void Initialise()
        {
            base.Initialise();
        }

        /// <summary>
        /// For each include flag still null after deserialization, the flag becomes true only when
        /// that wheel's channel is present and non-empty. A configured wheel is therefore included
        /// and an unset one excluded. Flags that were stored keep their values, and assignments go
        /// through the properties, so notifications are raised.
        /// </summary>
        protected override void OnDeserialized(StreamingContext context)
        {
            base.OnDeserialized(context);
            if (includeFLWheel == null)
            {
                IncludeFLWheel = flWheelChannel != null && !flWheelChannel.IsEmpty;
            }
            if (includeFRWheel == null)
            {
                IncludeFRWheel = frWheelChannel != null && !frWheelChannel.IsEmpty;
            }
            if (includeRLWheel == null)
            {
                IncludeRLWheel = rlWheelChannel != null && !rlWheelChannel.IsEmpty;
            }
            if (includeRRWheel == null)
            {
                IncludeRRWheel = rrWheelChannel != null && !rrWheelChannel.IsEmpty;
            }
        }

        /// <summary>
        /// Assigning null is ignored, so this setter cannot clear the channel. Assigning a channel
        /// when none was set, or when the current one is empty, switches IncludeFLWheel on.
        /// Replacing an existing channel leaves the flag as it was.
        /// </summary>
        public ChannelInfo? FLWheelChannel
        {
            get
            {
                return flWheelChannel;
            }
            set
            {
                if (flWheelChannel != value)
                {
                    if (value != null)
                    {
                        if (flWheelChannel == null || flWheelChannel.IsEmpty)
                        {
                            IncludeFLWheel = true;
                        }
                        flWheelChannel = value;
                        OnPropertyChanged("FLWheelChannel");
                    }
                }
            }
        }

        /// <summary>
        /// The setter compares the nullable field with a bool. Assigning false to a null flag
        /// therefore still stores false and raises a notification.
        /// </summary>
        public bool IncludeFLWheel
        {
            get
            {
                if (includeFLWheel == null)
                {
                    return false;
                }
                else
                {
                    return includeFLWheel.Value;
                }
            }
            set
            {
                if (includeFLWheel != value)
                {
                    includeFLWheel = value;
                    OnPropertyChanged("IncludeFLWheel");
                }
            }
        }

        /// <summary>
        /// Same rules as FLWheelChannel, applied to the front-right wheel and IncludeFRWheel.
        /// </summary>
        public ChannelInfo? FRWheelChannel
        {
            get
            {
                return frWheelChannel;
            }
            set
            {
                if (frWheelChannel != value)
                {
                    if (value != null)
                    {
                        if (frWheelChannel == null || frWheelChannel.IsEmpty)
                        {
                            IncludeFRWheel = true;
                        }

                        frWheelChannel = value;
                        OnPropertyChanged("FRWheelChannel");
                    }
                }
            }
        }

        public bool IncludeFRWheel
        {
            get
            {
                if (includeFRWheel == null)
                {
                    return false;
                }
                else
                {
                    return includeFRWheel.Value;
                }
            }
            set
            {
                if (includeFRWheel != value)
                {
                    includeFRWheel = value;
                    OnPropertyChanged("IncludeFRWheel");
                }
            }
        }

        /// <summary>
        /// Same rules as FLWheelChannel, applied to the rear-left wheel and IncludeRLWheel.
        /// </summary>
        public ChannelInfo? RLWheelChannel
        {
            get
            {
                return rlWheelChannel;
            }
            set
            {
                if (rlWheelChannel != value)
                {
                    if (value != null)
                    {
                        if (rlWheelChannel == null || rlWheelChannel.IsEmpty)
                        {
                            IncludeRLWheel = true;
                        }

                        rlWheelChannel = value;
                        OnPropertyChanged("RLWheelChannel");
                    }
                }
            }
        }

        public bool IncludeRLWheel
        {
            get
            {
                if (includeRLWheel == null)
                {
                    return false;
                }
                else
                {
                    return includeRLWheel.Value;
                }
            }
            set
            {
                if (includeRLWheel != value)
                {
                    includeRLWheel = value;
                    OnPropertyChanged("IncludeRLWheel");
                }
            }
        }

        /// <summary>
        /// Same rules as FLWheelChannel, applied to the rear-right wheel and IncludeRRWheel.
        /// </summary>
        public ChannelInfo? RRWheelChannel
        {
            get
            {
                return rrWheelChannel;
            }
            set
            {
                if (rrWheelChannel != value)
                {
                    if (value != null)
                    {
                        if (rrWheelChannel == null || rrWheelChannel.IsEmpty)
                        {
                            IncludeRRWheel = true;
                        }

                        rrWheelChannel = value;
                        OnPropertyChanged("RRWheelChannel");
                    }
                }
            }
        }

        public bool IncludeRRWheel
        {
            get
            {
                if (includeRRWheel == null)
                {
                    return false;
                }
                else
                {
                    return includeRRWheel.Value;
                }
            }
            set
            {
                if (includeRRWheel != value)
                {
                    includeRRWheel = value;
                    OnPropertyChanged("IncludeRRWheel");
                }
            }
        }

        public double SlipThreshold
        {
            get
            {
                return slipThreshold;
            }
            set
            {
                if (slipThreshold != value)
                {
                    slipThreshold = value;
                    OnPropertyChanged("SlipThreshold");
                }
            }
        }
        /// <summary>
        /// Setting this forces AnyWheel to the opposite value. For example, setting true from false
        /// stores true, notifies, and sets AnyWheel to false. AnyWheel notifies and sets AllWheels
        /// back to true, which already matches, so the recursion stops after one round.
        /// </summary>
        public bool AllWheels
        {
            get
            {
                return allWheels;
            }
            set
            {
                if (allWheels !=value)
                {
                    allWheels = value;
                    OnPropertyChanged("AllWheels");
                    AnyWheel = !allWheels;
                }
            }
        }
        /// <summary>
        /// Mirror of AllWheels. The nested call back into AllWheels ends once the values agree.
        /// </summary>
        public bool AnyWheel 
        {
            get
            {
                return anyWheel;
            }
            set
            {
                if (anyWheel != value)
                {
                    anyWheel = value;
                    OnPropertyChanged("AnyWheel");
                    AllWheels = !anyWheel;
                }
            }
        }
  
    }
}
