/*
 * Holds sensor settings used alongside signposts: angle and distance limits and an offset point,
 * each public setter raising a property change. Initialize loads the values from a
 * SignpostSettings_t EEPROM record, or from built-in defaults when there are no signposts, and
 * UpdateFromFileSettings loads them from a file instead. UpdateOldSettings takes a snapshot,
 * HasChanged compares the current values with it, and UpdateEeprom writes the values back only
 * when that comparison or the no-signpost rule calls for it. The signpost count is passed into
 * each of these calls; a count of zero means defaults on load and zeros on save.
 */
using Melmevo.Utilities.Win;
using Melmevo.VBox.Setup.DataTypes;
using Melmevo.VBox.Setup.Eeprom;
using System;

namespace Melmevo.VBox.Setup
{
    public class SensorSettings : BasePropertyChanged
    {

        /// <summary>
        /// These defaults are used whenever there are no signposts, and by SetSensorDefaults when a
        /// limit pair is zero.
        /// </summary>
        private const double MinimumAngleDefault = -45;
        private const double MaximumAngleDefault = 45;
        private const double MinimumDistanceDefault = 2;
        private const double MaximumDistanceDefault = 100;

        private double maximumAngle;
        private double maximumDistance;
        private double minimumAngle;
        private double minimumDistance;
        //Old Settings
        private double OldMaximumAngle;

        /// <summary>
        /// The Old* fields hold the snapshot from UpdateOldSettings that HasChanged compares
        /// against; with no signposts that snapshot is all zeros.
        /// </summary>
        private double OldMaximumDistance;
        private double OldMinimumAngle;
        private double OldMinimumDistance;
        private AdasPoint OldOffset;
        private AdasPoint offset = new AdasPoint();


        /// <summary>
        /// Loads the values straight away through Initialize; the parameterless constructor leaves
        /// every limit at zero and the offset at a new AdasPoint.
        /// </summary>
        public SensorSettings(SignpostSettings_t settings, int signPostsCount)
        {
            Initialize(settings, signPostsCount);
        }

        public SensorSettings()
        {
        }

        public AdasPoint Offset
        {
            get
            {
                return offset;
            }

            set
            {
                offset = value;
                RaisePropertyChanged(nameof(Offset));
            }
        }

        public double MaximumAngle
        {
            get
            {
                return maximumAngle;
            }

            set
            {
                maximumAngle = value;
                RaisePropertyChanged(nameof(MaximumAngle));
            }
        }

        public double MaximumDistance
        {
            get
            {
                return maximumDistance;
            }

            set
            {
                maximumDistance = value;
                RaisePropertyChanged(nameof(MaximumDistance));
            }
        }

        public double MinimumAngle
        {
            get
            {
                return minimumAngle;
            }

            set
            {
                minimumAngle = value;
                RaisePropertyChanged(nameof(MinimumAngle));
            }
        }

        public double MinimumDistance
        {
            get
            {
                return minimumDistance;
            }

            set
            {
                minimumDistance = value;
                RaisePropertyChanged(nameof(MinimumDistance));
            }
        }


        /// <summary>
        /// With signposts present, a change is any exact difference between a current value and its
        /// snapshot. With none, only the snapshot is looked at: a nonzero offset, minimum angle,
        /// minimum distance or maximum distance in it counts as a change. Removing every signpost
        /// after a snapshot taken with signposts therefore reports a change.
        /// </summary>
        internal bool HasChanged(int signPostsCount)
        {
            return signPostsCount == 0
                ? OldOffset.X != 0 ||
                OldOffset.Y != 0 ||
                OldMinimumAngle != 0 ||
                OldMinimumAngle != 0 ||
                OldMinimumDistance != 0 ||
                OldMaximumDistance != 0
                : OldOffset.X != offset.X ||
                OldOffset.Y != Offset.Y ||
                OldMinimumAngle != MinimumAngle ||
                OldMaximumAngle != MaximumAngle ||
                OldMinimumDistance != MinimumDistance ||
                OldMaximumDistance != MaximumDistance;
        }

        /// <summary>
        /// Sets the backing fields directly, so no property change is raised. With zero signposts
        /// the record is ignored and the defaults apply: angles -45 to 45, distances 2 to 100,
        /// offset (1, 0). Each record value is converted to float and then widened to double.
        /// </summary>
        internal void Initialize(SignpostSettings_t settings, int signPostsCount)
        {
            minimumAngle = signPostsCount == 0 ? MinimumAngleDefault : (float)settings.AngleMin;
            maximumAngle = signPostsCount == 0 ? MaximumAngleDefault : (float)settings.AngleMax;
            minimumDistance = signPostsCount == 0 ? MinimumDistanceDefault : (float)settings.DistanceMin;
            maximumDistance = signPostsCount == 0 ? MaximumDistanceDefault : (float)settings.DistanceMax;
            offset = signPostsCount == 0 ? new AdasPoint(1, 0) : new AdasPoint((float)settings.xLatOffset, (float)settings.yLngOffset);
        }

        /// <summary>
        /// Zeros each limit through its setter, so each raises its change; the offset is cleared by
        /// its own Reset, and no Offset change is raised by this method. SetSensorDefaults
        /// afterwards restores both limit pairs.
        /// </summary>
        public void Reset()
        {
            MinimumAngle = 0;
            MaximumAngle = 0;
            MinimumDistance = 0;
            MaximumDistance = 0;
            Offset.Reset();
        }

        /// <summary>
        /// A pair counts as unset only when both ends are zero, and each pair is handled on its
        /// own: angles 0 and 0 become -45 and 45, while distances 0 and 50 stay as they are. The
        /// offset is not touched.
        /// </summary>
        internal void SetSensorDefaults()
        {
            if (minimumAngle == 0 && maximumAngle == 0)
            {
                MinimumAngle = MinimumAngleDefault;
                MaximumAngle = MaximumAngleDefault;
            }
            if (minimumDistance == 0 && MaximumDistance == 0)
            {
                MinimumDistance = MinimumDistanceDefault;
                MaximumDistance = MaximumDistanceDefault;
            }
        }

        #region Internal Methods
        /// <summary>
        /// Leaves the record untouched unless RequiresUpdating holds. With signposts the current
        /// values are written; with none, all six fields are written as 0f. Each value is narrowed
        /// to float before the conversion to ByteSwapped.Single.
        /// </summary>
        internal void UpdateEeprom(ref SignpostSettings_t settings, int signPostsCount)
        {
            if (RequiresUpdating())
            {
                settings.AngleMin = (ByteSwapped.Single)(signPostsCount == 0 ? 0f : (float)minimumAngle);
                settings.AngleMax = (ByteSwapped.Single)(signPostsCount == 0 ? 0f : (float)maximumAngle);
                settings.DistanceMin = (ByteSwapped.Single)(signPostsCount == 0 ? 0f : (float)minimumDistance);
                settings.DistanceMax = (ByteSwapped.Single)(signPostsCount == 0 ? 0f : (float)maximumDistance);
                settings.xLatOffset = (ByteSwapped.Single)(signPostsCount == 0 ? 0f : (float)offset.X);
                settings.yLngOffset = (ByteSwapped.Single)(signPostsCount == 0 ? 0f : (float)offset.Y);
            }

            #region Local Methods
            // With no signposts, a nonzero current limit forces the write even when the snapshot
            // is unchanged; because Initialize puts the nonzero defaults in place, a record loaded
            // with no signposts is rewritten with zeros.
            bool RequiresUpdating()
            {
                return HasChanged(signPostsCount) ||
                    (signPostsCount == 0 && (
                        minimumAngle != 0 ||
                        maximumAngle != 0 ||
                        minimumDistance != 0 ||
                        maximumDistance != 0)
                    );
            }
            #endregion
        }

        /// <summary>
        /// Assigns through the setters so each value raises its change. Angles are clamped only on
        /// the outer side: AngleMax 120 becomes 90 and AngleMin -135 becomes -90, while values
        /// inside -90..90, the distances and the offset pass through unchanged.
        /// </summary>
        internal void UpdateFromFileSettings(Melmevo.FileRoutines.StaticPointSettings settings)
        {
            Offset = new AdasPoint(settings.XLatOffset, settings.YLngOffset);
            MaximumDistance = settings.DistanceMax;
            MinimumDistance = settings.DistanceMin;
            MaximumAngle = Math.Min(settings.AngleMax, 90);
            MinimumAngle = Math.Max(settings.AngleMin, -90);
        }

        /// <summary>
        /// With no signposts the snapshot is all zeros, the same values UpdateEeprom writes in that
        /// case. Otherwise the current values are copied and a new AdasPoint is built for the
        /// offset, so the snapshot does not share the live offset object.
        /// </summary>
        internal void UpdateOldSettings(int signPostsCount)
        {
            if (signPostsCount == 0)
            {
                OldOffset = new AdasPoint(0, 0);
                OldMinimumDistance = 0;
                OldMaximumDistance = 0;
                OldMinimumAngle = 0;
                OldMaximumAngle = 0;
                return;
            }

            OldOffset = new AdasPoint(offset.X, offset.Y);
            OldMinimumDistance = minimumDistance;
            OldMaximumDistance = MaximumDistance;
            OldMinimumAngle = MinimumAngle;
            OldMaximumAngle = MaximumAngle;
        }
        #endregion
    }
}
