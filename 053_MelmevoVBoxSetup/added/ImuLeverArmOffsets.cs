using System;
using Melmevo.Utilities;

namespace Melmevo.VBox.Setup
{
    /// <summary>
    /// A lever arm offset between two points of the vehicle (antenna, IMU, wheel, ...): each axis
    /// as a distance and a direction (right or left, ahead or behind, above or below). The signed
    /// values are positive to the right, ahead and above. An axis that is not enabled keeps zero.
    /// </summary>
    public partial class ImuLeverArmOffsets : BasePropertyChanged
    {
        private LeverArmRightLeft rightLeft;
        private double rightLeftValue;
        private LeverArmBehindAhead aheadBehind;
        private double aheadBehindValue;
        private LeverArmAboveBelow aboveBelow;
        private double aboveBelowValue;

        public ImuLeverArmOffsets(double rightLeft, double aheadBehind, double aboveBelow, bool isRightLeftEnabled, bool isAheadBehindEnabled, bool isAboveBelowEnabled)
        {
            IsRightLeftEnabled = isRightLeftEnabled;
            IsAheadBehindEnabled = isAheadBehindEnabled;
            IsAboveBelowEnabled = isAboveBelowEnabled;
            SignedRightLeftValue = isRightLeftEnabled ? rightLeft : 0;
            SignedAheadBehindValue = isAheadBehindEnabled ? aheadBehind : 0;
            SignedAboveBelowValue = isAboveBelowEnabled ? aboveBelow : 0;
        }

        public ImuLeverArmOffsets(ImuLeverArmOffsets other)
            : this(other.SignedRightLeftValue, other.SignedAheadBehindValue, other.SignedAboveBelowValue, other.IsRightLeftEnabled, other.IsAheadBehindEnabled, other.IsAboveBelowEnabled)
        {
        }

        public bool IsRightLeftEnabled { get; }

        public bool IsAheadBehindEnabled { get; }

        public bool IsAboveBelowEnabled { get; }

        public LeverArmRightLeft RightLeft
        {
            get => rightLeft;
            set
            {
                rightLeft = value;
                RaisePropertyChanged();
                RaisePropertyChanged(nameof(SignedRightLeftValue));
            }
        }

        public double RightLeftValue
        {
            get => rightLeftValue;
            set
            {
                rightLeftValue = Math.Abs(value);
                RaisePropertyChanged();
                RaisePropertyChanged(nameof(SignedRightLeftValue));
            }
        }

        public LeverArmBehindAhead AheadBehind
        {
            get => aheadBehind;
            set
            {
                aheadBehind = value;
                RaisePropertyChanged();
                RaisePropertyChanged(nameof(SignedAheadBehindValue));
            }
        }

        public double AheadBehindValue
        {
            get => aheadBehindValue;
            set
            {
                aheadBehindValue = Math.Abs(value);
                RaisePropertyChanged();
                RaisePropertyChanged(nameof(SignedAheadBehindValue));
            }
        }

        public LeverArmAboveBelow AboveBelow
        {
            get => aboveBelow;
            set
            {
                aboveBelow = value;
                RaisePropertyChanged();
                RaisePropertyChanged(nameof(SignedAboveBelowValue));
            }
        }

        public double AboveBelowValue
        {
            get => aboveBelowValue;
            set
            {
                aboveBelowValue = Math.Abs(value);
                RaisePropertyChanged();
                RaisePropertyChanged(nameof(SignedAboveBelowValue));
            }
        }

        /// <summary>The right-left distance, positive to the right.</summary>
        public double SignedRightLeftValue
        {
            get => RightLeft == LeverArmRightLeft.Left ? -RightLeftValue : RightLeftValue;
            set
            {
                RightLeft = value < 0 ? LeverArmRightLeft.Left : LeverArmRightLeft.Right;
                RightLeftValue = value;
            }
        }

        /// <summary>The ahead-behind distance, positive ahead.</summary>
        public double SignedAheadBehindValue
        {
            get => AheadBehind == LeverArmBehindAhead.Behind ? -AheadBehindValue : AheadBehindValue;
            set
            {
                AheadBehind = value < 0 ? LeverArmBehindAhead.Behind : LeverArmBehindAhead.Ahead;
                AheadBehindValue = value;
            }
        }

        /// <summary>The above-below distance, positive above.</summary>
        public double SignedAboveBelowValue
        {
            get => AboveBelow == LeverArmAboveBelow.Below ? -AboveBelowValue : AboveBelowValue;
            set
            {
                AboveBelow = value > 0 ? LeverArmAboveBelow.Above : LeverArmAboveBelow.Below;
                AboveBelowValue = value;
            }
        }

        public override string ToString() =>
            $"{RightLeftValue} {RightLeft}, {AheadBehindValue} {AheadBehind}, {AboveBelowValue} {AboveBelow}";
    }
}
