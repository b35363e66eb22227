using Melmevo.Core;
using Melmevo.DataSource;
using Melmevo.Utilities;
using Melmevo.VBOXTestSuite.DooringTest.Properties;
using Melmevo.VBOXTestSuite.PluginBase;
using Melmevo.VBOXTestSuite.PluginBase.Settings;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.Serialization;

namespace Melmevo.VBOXTestSuite.DooringTest
{
    /// <summary>
    /// Represents DooringTest specific settings
    /// </summary>
    [DataContract]
    public class DooringSettings : SettingsBase
    {
        /// <summary>
        /// Default lateral distance for a target deviation data point to be marked a target deviation breach.
        /// </summary>
        public const double DefaultLateralDeviationTolerance = 0.15;

        /// <summary>
        /// Start region offset from the start of the test, in seconds.
        /// </summary>
        [DataMember]
        private double startAtTimeOffset = 4;

        /// <summary>
        /// End region offset from the end of the test, in seconds.
        /// </summary>
        [DataMember]
        private double endAtTimeOffset = -0.4;

        /// <summary>
        /// Lower bound value (in metres) for the <see cref="HandleChannel"/>. When exceeded, 
        /// the handle will be transitioned to an operate state.
        /// </summary>
        [DataMember]
        private double handleOperateLowerBound;

        /// <summary>
        /// Lower bound value (in metres) for the <see cref="HandleChannel"/>. When exceeded, 
        /// the handle will be transitioned to a latch state.
        /// </summary>
        [DataMember]
        private double handleLatchLowerBound;

        /// <summary>
        /// A value determining whether to validate <see cref="DooringTestResult.TlatchRange"/>.
        /// </summary>
        [DataMember]
        private bool validateTlatch;

        /// <summary>
        /// Lower bound value (in metres) for the <see cref="HandleChannel"/>. When exceeded, 
        /// the handle will be transitioned to an open state.
        /// </summary>
        [DataMember]
        private double handleOpenLowerBound;

        /// <summary>
        /// A value determining whether to validate <see cref="DooringTestResult.TopenRange"/>.
        /// </summary>
        [DataMember]
        private bool validateTopen;

        /// <summary>
        /// A ChannelInfo for the TimeToCollision channel.
        /// </summary>
        [DataMember]
        private ChannelInfo timeToCollisionChannel;

        /// <summary>
        /// A <see cref="ChannelInfo"/> for the TargetSpeed channel.
        /// </summary>
        [DataMember]
        private ChannelInfo targetSpeedChannel;

        /// <summary>
        /// A <see cref="ChannelInfo"/> for the target longitudinal range channel.
        /// </summary>
        [DataMember]
        private ChannelInfo targetLongitudinalRangeChannel;

        /// <summary>
        /// A <see cref="ChannelInfo"/> for the target lateral range channel.
        /// </summary>
        [DataMember]
        private ChannelInfo targetLateralRangeChannel;

        /// <summary>
        /// A <see cref="ChannelInfo"/> for the door handle channel.
        /// </summary>
        [DataMember]
        private ChannelInfo handleChannel;

        /// <summary>
        /// A <see cref="ChannelInfo"/> for the car door channel.
        /// </summary>
        [DataMember]
        private ChannelInfo doorChannel;

        /// <summary>
        /// A value determining when the door is classified as opened.
        /// </summary>
        [DataMember]
        private double doorLowerBound;

        /// <summary>
        /// A <see cref="ChannelInfo"/> for the audio information channel.
        /// </summary>
        [DataMember]
        private ChannelInfo audioChannel;

        /// <summary>
        /// A value determining when the audio is classified as on.
        /// </summary>
        [DataMember]
        private double audioLowerBound;

        /// <summary>
        /// A <see cref="ChannelInfo"/> for the visual information channel.
        /// </summary>
        [DataMember]
        private ChannelInfo visualInformationChannel;

        /// <summary>
        /// A value determining when the visual information channel is classified as on.
        /// </summary>
        [DataMember]
        private double visualInformationChannelLowerBound;

        /// <summary>
        /// A <see cref="ChannelInfo"/> for the visual warning channel.
        /// </summary>
        [DataMember]
        private ChannelInfo visualWarningChannel;

        /// <summary>
        /// A value determining when the visual warning channel is classified as on.
        /// </summary>
        [DataMember]
        private double visualWarningChannelLowerBound;

        /// <summary>
        /// A <see cref="ChannelInfo"/> for the haptic channel.
        /// </summary>
        [DataMember]
        private ChannelInfo hapticChannel;

        /// <summary>
        /// A value determining when the haptic channel is classified as on.
        /// </summary>
        [DataMember]
        private double hapticLowerBound;

        /// <summary>
        /// Upper bound of the target longitudinal range, persisted so that the value survives
        /// serialisation of the settings; it is exposed through TargetLongRangeUpper.
        /// </summary>
        [DataMember]
        private double targetLongRangeUpperBackingField;
        /// <summary>
        /// Lower bound of the target longitudinal range, persisted alongside the upper bound and
        /// exposed through TargetLongRangeLower.
        /// </summary>
        [DataMember]
        private double targetLongRangeLowerBackingField;

        /// <summary>
        /// Lateral distance for a target deviation data point to be marked a target deviation breach.
        /// </summary>
        [DataMember]
        private double targetLateralDeviationTolerance = DefaultLateralDeviationTolerance;

        /// <summary>
        /// The target speed of the test.
        /// </summary>
        [DataMember]
        private double targetSpeed = 15;

        /// <summary>
        /// The allowed tolerance around the target speed.
        /// </summary>
        [DataMember]
        private double targetSpeedTolerance = 1;

        /// <summary>
        /// Gets the heading title to be shown above the test result.
        /// </summary>
        protected override HeadingTitle HeadingWithParameters => new HeadingTitle
            (
                Resources.HeadingText,
                new List<HeadingTitle.TitleElemment>
                        {
                            new HeadingTitle.TitleElemment { Text = string.Format("{0:F1}", StartAtTimeOffset) },
                            new HeadingTitle.TitleElemment { Text = string.Format("{0:F1}", EndAtTimeOffset) },
                        });

        /// <summary>
        /// Gets a value indicating whether to include the centre line deviation channel in the test region.
        /// </summary>
        protected override bool IncludeCentreLineDeviationChannelInTestRegion => true;

        /// <summary>
        /// Gets or Sets the Start value for the region of the test (Seconds)
        /// </summary>
        public double StartAtTimeOffset
        {
            // Returned as stored, in seconds, with no clamping, so a negative or oversized start
            // offset reaches the region logic unchanged.
            get => startAtTimeOffset;
            set
            {
                // No equality check here, so assigning the same value still raises a property
                // change notification.
                startAtTimeOffset = value;
                // The second argument to OnPropertyChanged is false in every setter of this class,
                // so all settings notify the same way.
                OnPropertyChanged(nameof(StartAtTimeOffset), false);
            }
        }

        /// <summary>
        /// Gets or Sets the End value for the region of the test (Seconds)
        /// </summary>
        public double EndAtTimeOffset
        {
            // The default of -0.4 is negative, so the region end is expected to sit before the end
            // of the test; the sign is kept as given.
            get => endAtTimeOffset;
            set
            {
                // Stored without validation; nothing here keeps the end offset consistent with the
                // start offset.
                endAtTimeOffset = value;
                // The heading text formats this value with one decimal place, so a value of -0.45
                // displays as -0.5 even though the full value is kept.
                OnPropertyChanged(nameof(EndAtTimeOffset), false);
            }
        }

        /// <summary>
        /// Gets or sets the upper bound of target long range.
        /// </summary>
        public double TargetLongRangeUpper
        {
            // Returned in whatever unit it was stored in; unlike TargetSpeed, no conversion is
            // applied on read.
            get => targetLongRangeUpperBackingField;
            set
            {
                // Values that differ by less than 1e-11 count as equal, so floating point noise
                // from bindings does not raise a change notification.
                if (Maths.Compare(value, targetLongRangeUpperBackingField, 0.00000000001) == ValueIs.EqualTo)
                    return;

                // Nothing forces this to stay above TargetLongRangeLower, so the two bounds can be
                // set in either order.
                targetLongRangeUpperBackingField = value;
                // Raised only when the value really changed, because of the tolerance check above.
                OnPropertyChanged(nameof(TargetLongRangeUpper), false);
            }
        }

        /// <summary>
        /// Gets or sets the lower bound of target long range.
        /// </summary>
        public double TargetLongRangeLower
        {
            // Read back exactly as stored, with no unit conversion.
            get => targetLongRangeLowerBackingField;
            set
            {
                // Uses the same 1e-11 tolerance as the upper bound, so identical assignments are
                // ignored quietly.
                if (Maths.Compare(value, targetLongRangeLowerBackingField, 0.00000000001) == ValueIs.EqualTo)
                    return;

                // No check against TargetLongRangeUpper is made, so a lower bound above the upper
                // bound is accepted.
                targetLongRangeLowerBackingField = value;
                // Raised only after a real change, matching the behaviour of the upper bound.
                OnPropertyChanged(nameof(TargetLongRangeLower), false);
            }
        }

        /// <summary>
        /// Gets or sets the lower bound value (in metres) for the <see cref="HandleChannel"/>. When exceeded, 
        /// the handle will be transitioned to an operate state.
        /// </summary>
        public double HandleOperateLowerBound
        {
            // Compared with the minimum handle value seen from the start of the test: a minimum
            // below this bound puts the run in the information category.
            get => handleOperateLowerBound;
            set
            {
                // Nothing orders this against the latch and open bounds; any ordering between the
                // three handle thresholds is left to the caller.
                handleOperateLowerBound = value;
                // A change notification is raised on every assignment, even when the value is
                // unchanged.
                OnPropertyChanged(nameof(HandleOperateLowerBound), false);
            }
        }

        /// <summary>
        /// Gets or sets the lower bound value (in metres) for the <see cref="HandleChannel"/>. When exceeded, 
        /// the handle will be transitioned to a latch state.
        /// </summary>
        public double HandleLatchLowerBound
        {
            // The result reads TlatchRange only when ValidateTlatch is set, so this bound has no
            // effect on results otherwise.
            get => handleLatchLowerBound;
            set
            {
                // Stored as given; it is not checked against the operate or open bounds.
                handleLatchLowerBound = value;
                OnPropertyChanged(nameof(HandleLatchLowerBound), false);
            }
        }

        /// <summary>
        /// Gets or sets a value determining whether to validate <see cref="DooringTestResult.TlatchRange"/>.
        /// </summary>
        public bool ValidateTlatch
        {
            // When false, TlatchRange on the result is never assigned by OnResultRecieved and
            // stays null.
            get => validateTlatch;
            set
            {
                // Toggling this takes effect only when the result is next received; values already
                // set on a result are not cleared.
                validateTlatch = value;
                OnPropertyChanged(nameof(ValidateTlatch), false);
            }
        }

        /// <summary>
        /// Gets or sets the lower bound value (in metres) for the <see cref="HandleChannel"/>. When exceeded, 
        /// the handle will be transitioned to an open state.
        /// </summary>
        public double HandleOpenLowerBound
        {
            // Used only when ValidateTopen is true, because TopenRange is filled only in that
            // case.
            get => handleOpenLowerBound;
            set
            {
                // Stored without range checks against the other handle bounds.
                handleOpenLowerBound = value;
                OnPropertyChanged(nameof(HandleOpenLowerBound), false);
            }
        }

        /// <summary>
        /// Gets or sets a value determining whether to validate <see cref="DooringTestResult.TopenRange"/>.
        /// </summary>
        public bool ValidateTopen
        {
            // When false, TopenRange on the result is left unassigned.
            get => validateTopen;
            set
            {
                // Takes effect the next time OnResultRecieved runs.
                validateTopen = value;
                OnPropertyChanged(nameof(ValidateTopen), false);
            }
        }

        /// <summary>
        /// Gets or sets the time to collision channel.
        /// </summary>
        public ChannelInfo TimeToCollisionChannel
        {
            // The channel name is read with a null-conditional, so leaving this unset gives null
            // alert times rather than an exception.
            get => timeToCollisionChannel;
            set
            {
                // Null is accepted here; FindFirstLineResult guards the name lookup with ?. when
                // it reads this channel.
                timeToCollisionChannel = value;
                OnPropertyChanged(nameof(TimeToCollisionChannel), false);
            }
        }

        /// <summary>
        /// Gets or sets the target speed channel.
        /// </summary>
        public ChannelInfo TargetSpeedChannel
        {
            // The result passes this straight into GetMinMaxValueFromStartOfTest, and a null min
            // and max from that call falls back to 0 km/h.
            get => targetSpeedChannel;
            set
            {
                // Accepted even when null; the speed minimum and maximum then default to zero.
                targetSpeedChannel = value;
                OnPropertyChanged(nameof(TargetSpeedChannel), false);
            }
        }

        /// <summary>
        /// Gets or sets the target longitudinal range channel.
        /// </summary>
        public ChannelInfo TargetLongitudinalRangeChannel
        {
            // Supplies the longitudinal range recorded for the visual and handle range columns in
            // the result.
            get => targetLongitudinalRangeChannel;
            set
            {
                // A null value leaves every range column in the result null.
                targetLongitudinalRangeChannel = value;
                OnPropertyChanged(nameof(TargetLongitudinalRangeChannel), false);
            }
        }

        /// <summary>
        /// Gets or sets the target lateral range channel.
        /// </summary>
        public ChannelInfo TargetLateralRangeChannel
        {
            // When null, the lateral deviation is computed from (0, 0) and so becomes 0.
            get => targetLateralRangeChannel;
            set
            {
                // Null is accepted here and handled by the null check in the result.
                targetLateralRangeChannel = value;
                OnPropertyChanged(nameof(TargetLateralRangeChannel), false);
            }
        }


        /// <summary>
        /// Gets or sets the door handle channel.
        /// </summary>
        public ChannelInfo HandleChannel
        {
            // The result reads Channel with ?., so a null handle channel gives no min and max and
            // the run falls into the retention category.
            get => handleChannel;
            set
            {
                // Assigning null here sends every run to the retention category.
                handleChannel = value;
                OnPropertyChanged(nameof(HandleChannel), false);
            }
        }

        /// <summary>
        /// Gets or sets the device responsible for transmitting a live door channel.
        /// </summary>
        public ChannelInfo DoorChannel
        {
            // The result reads DoorChannel.Channel without a null check on DoorChannel itself, so
            // this channel is expected to be set.
            get => doorChannel;
            set
            {
                // Assigning null is not guarded in this setter.
                doorChannel = value;
                OnPropertyChanged(nameof(DoorChannel), false);
            }
        }

        /// <summary>
        /// Gets or sets a value determining when the door is classified as opened.
        /// </summary>
        public double DoorLowerBound
        {
            // Determines when the door counts as opened; the stored value is passed on unchanged.
            get => doorLowerBound;
            set
            {
                // Stored as given, with no range check.
                doorLowerBound = value;
                OnPropertyChanged(nameof(DoorLowerBound), false);
            }
        }

        /// <summary>
        /// Gets or sets the device responsible for transmitting a live audio channel.
        /// </summary>
        public ChannelInfo AudioChannel
        {
            // Supplies the signal behind the Condition_Audio line result.
            get => audioChannel;
            set
            {
                // A null value is accepted without a check.
                audioChannel = value;
                OnPropertyChanged(nameof(AudioChannel), false);
            }
        }

        /// <summary>
        /// Gets or sets a value determining when the audio is classified as on.
        /// </summary>
        public double AudioLowerBound
        {
            // Sets the level at which audio counts as on.
            get => audioLowerBound;
            set
            {
                // Stored without validation.
                audioLowerBound = value;
                OnPropertyChanged(nameof(AudioLowerBound), false);
            }
        }

        /// <summary>
        /// Gets or sets the device responsible for transmitting a live visual information channel.
        /// </summary>
        public ChannelInfo VisualInformationChannel
        {
            // Supplies the signal behind the Condition_VisualInformation line result, which the
            // information category uses.
            get => visualInformationChannel;
            set
            {
                // A null value is accepted without a check.
                visualInformationChannel = value;
                OnPropertyChanged(nameof(VisualInformationChannel), false);
            }
        }

        /// <summary>
        /// Gets or sets a value determining when the visual information channel is classified as on.
        /// </summary>
        public double VisualInformationChannelLowerBound
        {
            // Sets the level at which the visual information channel counts as on.
            get => visualInformationChannelLowerBound;
            set
            {
                // Stored without validation.
                visualInformationChannelLowerBound = value;
                OnPropertyChanged(nameof(VisualInformationChannelLowerBound), false);
            }
        }

        /// <summary>
        /// Gets or sets the device responsible for transmitting a live visual warning channel.
        /// </summary>
        public ChannelInfo VisualWarningChannel
        {
            // Supplies the signal behind the Condition_VisualWarning line result, which the
            // retention category uses.
            get => visualWarningChannel;
            set
            {
                // A null value is accepted without a check.
                visualWarningChannel = value;
                OnPropertyChanged(nameof(VisualWarningChannel), false);
            }
        }

        /// <summary>
        /// Gets or sets a value determining when the visual warning channel is classified as on.
        /// </summary>
        public double VisualWarningChannelLowerBound
        {
            // Sets the level at which the visual warning channel counts as on.
            get => visualWarningChannelLowerBound;
            set
            {
                // Stored without validation.
                visualWarningChannelLowerBound = value;
                OnPropertyChanged(nameof(VisualWarningChannelLowerBound), false);
            }
        }

        /// <summary>
        /// Gets or sets the device responsible for transmitting a live haptic channel.
        /// </summary>
        public ChannelInfo HapticChannel
        {
            // Supplies the signal behind the Condition_Haptic line result.
            get => hapticChannel;
            set
            {
                // A null value is accepted without a check.
                hapticChannel = value;
                OnPropertyChanged(nameof(HapticChannel), false);
            }
        }

        /// <summary>
        /// Gets or sets a value determining when the haptic channel is classified as on.
        /// </summary>
        public double HapticLowerBound
        {
            // Sets the level at which haptic counts as on.
            get => hapticLowerBound;
            set
            {
                // Stored without validation.
                hapticLowerBound = value;
                OnPropertyChanged(nameof(HapticLowerBound), false);
            }
        }

        /// <summary>
        /// Gets or sets the target speed of the test.
        /// </summary>
        public double TargetSpeed
        {
            // The getter converts the stored value with ConvertFromDefaultSpeedUnit, but the
            // setter stores its input unconverted, so a read followed by a write of the same value
            // is not guaranteed to round-trip.
            get => Melmevo.DataSource.SpeedConstants.ConvertFromDefaultSpeedUnit(targetSpeed, SpeedUnit.KilometresPerHour);
            set
            {
                // Stored exactly as given, in contrast to the converted value the getter returns.
                targetSpeed = value;
                OnPropertyChanged(nameof(TargetSpeed), false);
            }
        }

        /// <summary>
        /// Gets or sets the allowed tolerance around the target speed.
        /// </summary>
        [SuppressMessage("Style", "IDE1006:Naming Styles", Justification = "Pascal case for public interface")]
        public double TargetSpeedTolerance
        {
            // Converted on read in the same way as TargetSpeed, so both are compared in the same
            // units when the result validates the speeds.
            get => Melmevo.DataSource.SpeedConstants.ConvertFromDefaultSpeedUnit(targetSpeedTolerance, SpeedUnit.KilometresPerHour);
            set
            {
                // Stored without conversion, like TargetSpeed.
                targetSpeedTolerance = value;
                OnPropertyChanged(nameof(TargetSpeedTolerance), false);
            }
        }

        /// <summary>
        /// Gets or sets the lateral distance for a target deviation data point to be marked a target deviation breach.
        /// </summary>
        public double TargetLateralDeviationTolerance
        {
            // Read by OnValidateResult in place of its fallback of 0.15 whenever DooringSettings
            // is available.
            get => targetLateralDeviationTolerance;
            set
            {
                // Nothing prevents a negative tolerance; with one, every run fails the lateral
                // deviation check.
                targetLateralDeviationTolerance = value;
                OnPropertyChanged(nameof(TargetLateralDeviationTolerance), false);
            }
        }

        /// <summary>
        /// Notifies that the available channels have changed.
        /// </summary>
        public void RefreshAvailableChannels()
            => OnPropertyChanged(nameof(AvailableUnCategorisedChannels), false);
    }
}
