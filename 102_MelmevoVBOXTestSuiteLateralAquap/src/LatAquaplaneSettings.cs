/*
 * Holds the saved configuration of the lateral aquaplane test: three named gates, how a run ends
 * (at the end-of-bath gate or after a set distance), a start offset, acceleration smoothing, the
 * analysis speed window and the lateral acceleration channel. Fields marked DataMember are
 * serialized through the DataContract, and each setter raises a change notification only when the
 * value really changes. The TestEndsAtEndOfWaterBath flag steers several members at once: whether
 * the third gate is offered, whether it can be marked, which heading is shown, and whether a zero
 * end distance fails validation. The list of acceleration sources is built lazily from the
 * available channels.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using System.Runtime.Serialization;
using System.Windows.Media;
using Melmevo.Core;
using Melmevo.DataSource;
using Melmevo.FileRoutines;
using Melmevo.Utillities;
using Melmevo.VBOXTestSuite.LateralAquaplaneTest.Properties;
using Melmevo.VBOXTestSuite.PluginBase;
using Melmevo.VBOXTestSuite.PluginBase.MultipleRunsTest;
using Melmevo.VBOXTestSuite.PluginBase.Settings;

namespace Melmevo.VBOXTestSuite.LateralAquaplaneTest
{
    /// <summary>
    /// Settings for Lateral Aquaplane Test.
    /// </summary>
    [DataContract]
    public class LatAquaplaneSettings : SettingsBase
    {
        #region const's
        /// <summary>
        /// LatAquaplaneCondition looks up gates by these keys: StartOfTest gives the reset
        /// condition, StartOfBath the start condition and EndOfBath the end condition, so changing
        /// a key changes which gate drives each condition.
        /// </summary>
        internal const string Gate1Key = "StartOfTest";
        internal const string Gate2Key = "StartOfBath";
        internal const string Gate3Key = "EndOfBath";
        /// <summary>
        /// Serves as the default for SmoothLevel, and OnConfigurationChanged also writes it onto
        /// every pre-entry tolerance condition.
        /// </summary>
        private const int ToleranceValidationChannelsSmoothLevel = 4;
        #endregion

        #region Private fields.
        /// <summary>
        /// LatAquaplaneCondition returns this as the distance from the start condition to the start
        /// of the test.
        /// </summary>
        [DataMember]
        private double startOffset;

        /// <summary>
        /// Read only when testEndsAtEndOfWaterBath is false; the run then ends once the Distance
        /// channel is greater than this value.
        /// </summary>
        [DataMember]
        private double testEndsAtDistance;

        [DataMember]
        private bool testEndsAtEndOfWaterBath;

        [DataMember]
        private bool useGPSAcceleration;

        /// <summary>
        /// Not a DataMember, so it is not serialized; the getter of LateralAccelerationSources
        /// rebuilds it on demand.
        /// </summary>
        private List<ChannelInfo> lateralAccelerationSources;

        /// <summary>
        /// The initializer runs only when the object is created with new, because
        /// DataContractSerializer does not call field initializers or constructors; deserialized
        /// instances take this value from the stored data.
        /// </summary>
        [DataMember]
        private ChannelInfo lateralAccelerationSource =
            new ChannelInfo(new MelmevoChannel("Y_Accel", 0, VBoxChannel.None, "g"));

        [DataMember]
        private bool smoothAcceleration;

        [DataMember]
        private int smoothLevel;

        [DataMember]
        private double analysisStartSpeed;
        
        [DataMember]
        private double analysisEndSpeed;
        #endregion

        #region Constructors

        /// <summary>
        /// Defaults are: end at the bath end, an analysis window from 50 to 80, and smoothing on at
        /// level 4. startOffset, testEndsAtDistance and useGPSAcceleration keep their zero and
        /// false defaults.
        /// </summary>
        public LatAquaplaneSettings()
        {
            testEndsAtEndOfWaterBath = true;
            analysisStartSpeed = 50;
            analysisEndSpeed = 80;
            smoothAcceleration = true;
            smoothLevel = ToleranceValidationChannelsSmoothLevel;
        }

        #endregion

        #region Overridden Methods/Properties
        /// <summary>
        /// Returns the gates to be captured
        /// </summary>
        protected override IEnumerable<GateInfo> GatesToBeCaptured
        {
            get
            {
                // The getter is an iterator, so TestEndsAtEndOfWaterBath is read when the sequence
                // is enumerated, not when the property is read. The third gate passes that flag
                // where the first two pass true, and it is a Point gate rather than a Split gate.
                yield return new GateInfo(Gate1Key, Resources.Gate1Caption, true, Colors.Green, true, GateInfo.GateType.Split, size: 20);
                yield return new GateInfo(Gate2Key, Resources.Gate2Caption, true, Colors.Blue, true, GateInfo.GateType.Split, size: 20);
                yield return new GateInfo(Gate3Key, Resources.Gate3Caption, true, Colors.Red, TestEndsAtEndOfWaterBath, type: GateInfo.GateType.Point, size: 20);
            }
        }

        /// <summary>
        /// Returns whether the given gate is used in any gate related parameter
        /// </summary>
        /// <param name="gateSetting">The gate setting.</param>
        /// <returns></returns>
        protected override bool IsGateUsedInTestCondition(GateSettings gateSetting)
        {
            // Every gate counts as used, whatever the end mode is.
            return true;
        }

        /// <summary>
        /// Gets the heading title for options panel
        /// </summary>
        protected override HeadingTitle HeadingWithParameters
        {
            get
            {
                // Picks one of four headings from the flag and an exact zero test on StartOffset.
                // For example, a distance end with offset 10 and distance 200 gives Header1 with
                // 10 and 200. A distance end with offset 0 gives Header2 with just the distance. A
                // bath end with offset 0 gives Header3 with no values. A bath end with a nonzero
                // offset falls through to Header4 with the offset.
                if (!TestEndsAtEndOfWaterBath && StartOffset != 0)
                {
                    return new HeadingTitle(Resources.Header1, new List<HeadingTitle.TitleElemment>
                    {
                        new HeadingTitle.TitleElemment{Value=StartOffset,UnitType=ParameterUnitType.Distance},
                        new HeadingTitle.TitleElemment{Value=TestEndsAtDistance,UnitType=ParameterUnitType.Distance}
                    });
                }

                if (!TestEndsAtEndOfWaterBath && StartOffset == 0)
                {
                    return new HeadingTitle(Resources.Header2, new List<HeadingTitle.TitleElemment>
                    {
                        new HeadingTitle.TitleElemment{Value=TestEndsAtDistance,UnitType=ParameterUnitType.Distance},
                    });
                }

                if (TestEndsAtEndOfWaterBath && StartOffset == 0)
                {
                    return new HeadingTitle(Resources.Header3);
                }

                return new HeadingTitle(Resources.Header4, new List<HeadingTitle.TitleElemment>
                {
                    new HeadingTitle.TitleElemment{Value=StartOffset,UnitType=ParameterUnitType.Distance},
                });
            }
        }

        #endregion

        #region Public properties

        /// <summary>
        /// Gets or sets the start offset.
        /// </summary>
        /// <value>
        /// The start offset.
        /// </value>
        public double StartOffset
        {
            get
            {
                return startOffset;
            }
            set
            {
                if (startOffset != value)
                {
                    startOffset = value;
                    OnPropertyChanged("StartOffset");
                }
            }
        }

        /// <summary>
        /// Gets or sets the test ends at distance.
        /// </summary>
        /// <value>
        /// The test ends at distance.
        /// </value>
        public double TestEndsAtDistance
        {
            get
            {
                return testEndsAtDistance;
            }
            set
            {
                if (testEndsAtDistance != value)
                {
                    testEndsAtDistance = value;
                    OnPropertyChanged("TestEndsAtDistance");
                }
            }
        }

        /// <summary>
        /// Gets or sets the test ends at end of water bath.
        /// </summary>
        /// <value>
        /// The test ends at end of water bath.
        /// </value>
        public bool TestEndsAtEndOfWaterBath
        {
            get
            {
                return testEndsAtEndOfWaterBath;
            }
            set
            {
                if (testEndsAtEndOfWaterBath != value)
                {
                    testEndsAtEndOfWaterBath = value;
                    OnPropertyChanged("TestEndsAtEndOfWaterBath");
                }
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether [use GPS acceleration].
        /// </summary>
        /// <value><c>true</c> if [use GPS acceleration]; otherwise, <c>false</c>.</value>
        public bool UseGPSAcceleration
        {
            get
            {
                return useGPSAcceleration;
            }

            set
            {
                if (useGPSAcceleration != value)
                {
                    useGPSAcceleration = value;
                    OnPropertyChanged("UseGPSAcceleration");
                }
            }
        }

        /// <summary>
        /// Gets or sets the lateral acceleration source.
        /// </summary>
        /// <value>
        /// The lateral acceleration source.
        /// </value>
        public ChannelInfo LateralAccelerationSource
        {
            get
            {
                return lateralAccelerationSource;
            }
            set
            {
                // The static object.Equals uses the value's own Equals. Assigning an equal
                // instance therefore leaves the field unchanged and raises no notification.
                if (Equals(value, lateralAccelerationSource))
                {
                    return;
                }

                lateralAccelerationSource = value;
                OnPropertyChanged("LateralAccelerationSource");
            }
        }

        /// <summary>
        /// Gets the lateral acceleration sources.
        /// </summary>
        /// <value>
        /// The lateral acceleration sources.
        /// </value>
        [NoSnapShot]
        public List<ChannelInfo> LateralAccelerationSources
        {
            get
            {
                // The list is rebuilt when it is missing or holds fewer than 4 entries, so a short
                // list is rebuilt on every read. Each rebuild replaces the instance, so a list a
                // caller obtained earlier is not updated.
                if (lateralAccelerationSources == null || lateralAccelerationSources.Count < 4)
                {
                    this.RefreshLateralAccelerationSources();
                }

                return lateralAccelerationSources;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether [smooth acceleration].
        /// </summary>
        /// <value><c>true</c> if [smooth acceleration]; otherwise, <c>false</c>.</value>
        public bool SmoothAcceleration
        {
            get
            {
                return smoothAcceleration;
            }

            set
            {
                if (smoothAcceleration != value)
                {
                    smoothAcceleration = value;
                    OnPropertyChanged("SmoothAcceleration");
                }
            }
        }

        /// <summary>
        /// Gets or sets the smooth level.
        /// </summary>
        /// <value>
        /// The smooth level.
        /// </value>
        public int SmoothLevel
        {
            get
            {
                return smoothLevel;
            }

            set
            {
                if (smoothLevel != value)
                {
                    smoothLevel = value;
                    OnPropertyChanged("SmoothLevel");
                }
            }
        }

        /// <summary>
        /// Gets or sets the analysis start speed
        /// </summary>
        [NoRescan]
        public double AnalysisStartSpeed
        {
            get
            {
                return analysisStartSpeed;
            }

            set
            {
                if (analysisStartSpeed != value)
                {
                    analysisStartSpeed = value;
                    OnPropertyChanged("AnalysisStartSpeed");
                }
            }
        }
         
        /// <summary>
        /// Gets or sets the analysis end speed
        /// </summary>
        [NoRescan]
        public double AnalysisEndSpeed
        {
            get
            {
                return analysisEndSpeed;
            }

            set
            {
                if (analysisEndSpeed != value)
                {
                    analysisEndSpeed = value;
                    OnPropertyChanged("AnalysisEndSpeed");
                }
            }
        }
        #endregion

        #region Protected Methods
        protected override bool CanMarkGate(string gateKey)
        {
            // The end-of-bath gate is blocked only when the run ends at a distance. This matches
            // the flag the third gate passes in GatesToBeCaptured.
            if (gateKey == Gate3Key && !testEndsAtEndOfWaterBath)
                return false;
            return true;
        }

        /// <summary>
        /// On configuration change, validates the settings.
        /// </summary>
        /// <returns>
        /// Validation string
        /// </returns>
        protected override string ValidateOnConfigurationChange()
        {
            // When the run ends at a distance, a zero distance returns the localized message
            // before base validation runs. Otherwise the base result is returned.
            if (!testEndsAtEndOfWaterBath && TestEndsAtDistance == 0)
            {
                return Resources.TestEndDistanceValidation;
            }
            return base.ValidateOnConfigurationChange();
        }


        protected override void OnConfigurationChanged()
        {
            // The base runs first, then every pre-entry tolerance condition gets its smooth level
            // overwritten with the constant rather than the SmoothLevel property. Any other level
            // on those conditions is replaced each time the configuration changes.
            base.OnConfigurationChanged();

            if (PreEntryToleranceConditions != null)
            {
                foreach (PassCondition p in PreEntryToleranceConditions)
                {
                    p.SmoothLevel = ToleranceValidationChannelsSmoothLevel;
                }
            }
        }
        #endregion

        #region Protected Helpers

        /// <summary>
        /// Initializes the list of available lateral acceleration sources.
        /// </summary>
        protected void RefreshLateralAccelerationSources()
        {
            // Copies the uncategorised channels; Cast throws InvalidCastException if any element
            // is not a ChannelInfo.
            lateralAccelerationSources = new List<ChannelInfo>(AvailableUnCategorisedChannels.Cast<ChannelInfo>());

            // Matches the common lateral acceleration channel by name, ignoring case. If no
            // channel matches, the null-conditional access leaves gpsAccel null and nothing is
            // inserted.
            MelmevoChannel gpsAccel =
                AvailableCommonChannels.Find(
                    c => string.Equals(c.ChannelName, ChannelNames.LateralAcceleration, StringComparison.InvariantCultureIgnoreCase))?.Channel;

            if (gpsAccel != null)
            {
                // Inserting at index 0 puts the GPS lateral acceleration ahead of the
                // uncategorised channels.
                lateralAccelerationSources.Insert(0, new ChannelInfo(gpsAccel));
            }
        }

        #endregion
    }
}
