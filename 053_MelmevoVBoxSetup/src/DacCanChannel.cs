/*
 * Holds the editable settings of one DAC output channel carried as a CAN signal, and reports each
 * change through the inherited property-change notifications. The output mode drives most of the
 * other values: it picks the range limits, the range title and part of the description. Setting
 * the mode re-raises every property that depends on it, then clamps Minimum and Maximum into the
 * new limits. Dependent property names are raised by hand, so a new derived property needs its own
 * notification wherever its inputs change.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Melmevo.Core;
using Melmevo.DataSource;

namespace Melmevo.VBox.Setup
{
    public class DacCanChannel : CanFullSignal
    {
        /// <summary>
        /// Wraps the constructor's list rather than copying it, so later changes to the caller's
        /// list show through here.
        /// </summary>
        private ReadOnlyCollection<DacChannelOutputMode> availableOutputModes;
        private bool isLowerStateOn;
        private bool isMiddleStateOn;
        private bool isUpperStateOn;
        private DacChannelOutputMode outputMode;

        private double maximum;
        private double maximumThreshold;
        private double minimum;
        private double minimumThreshold;

        public readonly int Index;

        /// <summary>
        /// The mode must already be in the list, or an ArgumentException is thrown; only Index is
        /// set before that check.
        /// </summary>
        public DacCanChannel(int index, DacChannelOutputMode mode, List<DacChannelOutputMode> availableOutputModes)
        {
            Index = index;

            if (availableOutputModes.IndexOf(mode) == -1)
            {
                throw new ArgumentException("DacCanChannel() - mode does not appear in list of available modes");
            }

            outputMode = mode;
            this.availableOutputModes = new ReadOnlyCollection<DacChannelOutputMode>(availableOutputModes);

            // Description embeds Name, so a Name change is relayed as a Description change.
            PropertyChanged += (s, e) =>
                {
                    if (string.Equals(e.PropertyName, "Name"))
                    {
                        OnPropertyChanged("Description");
                    }
                };
        }

        /// <summary>
        /// Analogue and Frequency have fixed upper limits of 10 and 2000. Every other mode returns
        /// the current Maximum, so the limit moves with it, which is why the Maximum setter also
        /// raises AbsoluteMaximum.
        /// </summary>
        public double AbsoluteMaximum
        {
            get
            {
                switch (OutputMode)
                {
                    case DacChannelOutputMode.Analogue:
                        return 10;

                    case DacChannelOutputMode.Frequency:
                        return 2000;

                    default:
                        return maximum;
                }
            }
        }

        /// <summary>
        /// Mirrors AbsoluteMaximum: 0 for Analogue, 1 for Frequency, otherwise the current Minimum.
        /// </summary>
        public double AbsoluteMinimum
        {
            get
            {
                switch (OutputMode)
                {
                    case DacChannelOutputMode.Analogue:
                        return 0;

                    case DacChannelOutputMode.Frequency:
                        return 1;

                    default:
                        return minimum;
                }
            }
        }

        public ReadOnlyCollection<DacChannelOutputMode> AvailableOutputModes
        {
            get
            {
                return availableOutputModes;
            }
        }

        /// <summary>
        /// One-based and padded to at least two digits: Index 0 gives "01", Index 9 gives "10",
        /// Index 99 gives "100".
        /// </summary>
        public string ChannelIndex
        {
            get
            {
                return (Index + 1).ToString("00");
            }
        }

        public string Description
        {
            get
            {
                // For Index 2 this reads "3 - ", then Name, then the localised mode in
                // parentheses; it reads the field, so it follows OutputMode directly.
                return string.Format("{0} - {1} ({2})", Index + 1, Name, outputMode.LocalisedString());
            }
        }

        public bool IsLowerStateOn
        {
            get
            {
                return isLowerStateOn;
            }

            set
            {
                isLowerStateOn = value;
                OnPropertyChanged("IsLowerStateOn");
            }
        }

        public bool IsMiddleStateOn
        {
            get
            {
                return isMiddleStateOn;
            }

            set
            {
                isMiddleStateOn = value;
                OnPropertyChanged("IsMiddleStateOn");
            }
        }

        public bool IsOutputModeSelectionEnabled
        {
            get
            {
                // True only when two or more modes were supplied.
                return availableOutputModes.Count > 1;
            }
        }

        public bool IsUpperStateOn
        {
            get
            {
                return isUpperStateOn;
            }

            set
            {
                isUpperStateOn = value;
                OnPropertyChanged("IsUpperStateOn");
            }
        }

        public double Maximum
        {
            get
            {
                return maximum;
            }

            set
            {
                maximum = value;
                OnPropertyChanged("Maximum");
                OnPropertyChanged("AbsoluteMaximum");
            }
        }

        public double MaximumThreshold
        {
            get
            {
                return maximumThreshold;
            }

            set
            {
                maximumThreshold = value;
                OnPropertyChanged("MaximumThreshold");
            }
        }

        public double Minimum
        {
            get
            {
                return minimum;
            }

            set
            {
                minimum = value;
                OnPropertyChanged("Minimum");
                OnPropertyChanged("AbsoluteMinimum");
            }
        }

        public double MinimumThreshold
        {
            get
            {
                return minimumThreshold;
            }

            set
            {
                minimumThreshold = value;
                OnPropertyChanged("MinimumThreshold");
            }
        }

        public DacChannelOutputMode OutputMode
        {
            get
            {
                return outputMode;
            }

            set
            {
                // The new mode is stored before the notifications and clamps because
                // AbsoluteMaximum and AbsoluteMinimum read it.
                outputMode = value;
                OnPropertyChanged("OutputMode");
                OnPropertyChanged("RangeGroupBoxTitle");
                OnPropertyChanged("Description");
                OnPropertyChanged("AbsoluteMaximum");
                OnPropertyChanged("AbsoluteMinimum");
                OnPropertyChanged("OutputModeAsString");

                // The order of the clamps matters: Maximum and then Minimum are pulled down to the
                // upper limit, then Minimum and then Maximum are raised to the lower limit.
                // Switching to Analogue with Minimum 200 and Maximum 500 leaves both at 10;
                // switching to Frequency with Minimum -5 and Maximum 0 leaves both at 1. Each
                // assignment goes through its setter and raises that setter's notifications.
                if (Maximum > AbsoluteMaximum)
                {
                    Maximum = AbsoluteMaximum;
                }

                // In modes without fixed limits, AbsoluteMaximum is the current Maximum, so this
                // step fires only when Minimum exceeds Maximum, and it pulls Minimum down to
                // Maximum.
                if (Minimum > AbsoluteMaximum)
                {
                    Minimum = AbsoluteMaximum;
                }

                if (Minimum < AbsoluteMinimum)
                {
                    Minimum = AbsoluteMinimum;
                }

                if (Maximum < AbsoluteMinimum)
                {
                    Maximum = AbsoluteMinimum;
                }
            }
        }

        public string OutputModeAsString
        {
            get
            {
                return outputMode.LocalisedString();
            }
        }

        public string RangeGroupBoxTitle
        {
            get
            {
                string title = Properties.BaseModulesResources.VoltageRange;

                // Any mode other than Frequency and Level keeps the voltage title.
                if (outputMode == DacChannelOutputMode.Frequency)
                {
                    title = Properties.BaseModulesResources.FrequencyRange;
                }
                else if (outputMode == DacChannelOutputMode.Level)
                {
                    title = Properties.BaseModulesResources.Threshold;
                }

                return title;
            }
        }
    }
}
