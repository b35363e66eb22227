/*
 * Holds one run's frequency distribution. Channel samples are sorted into fixed-width bins
 * measured in base units. Each bin keeps either a count or an accumulated time or distance.
 * AddFrequency counts samples, while AddTimeElapsedOrDistanceTravelled splits each step's time or
 * distance across the bins of the previous and current sample through AddFrequencyValue. The grid
 * reads bin values through dynamic member names: TryGetMember maps a name to a bin range, and
 * GetFrequencyValue wraps the stored number in a typed value, optionally as a percentage.
 * Selecting a run draws a colour from the setting's colour provider, and deselecting returns it.
 */
using CommunityToolkit.Mvvm.Messaging;

using Melmevo.Charts;
using Melmevo.Core;
using Melmevo.DataSource;
using Melmevo.SessionManager;
using Melmevo.TestConditions;
using Melmevo.Utilities;
using Melmevo.Utilities.Win;
using Melmevo.VBOXTestSuite.PluginBase.Graph;
using Melmevo.VBOXTestSuite.PluginBase.Settings;

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Dynamic;
using System.Linq;
using System.Windows.Media;

namespace Melmevo.VBOXTestSuite.PluginBase.MultipleRunsTest
{
    public class FrequencyDistributionResult : DynamicObject, INotifyPropertyChanged, IGraphResult
    {
        private FrequencyDistributionSetting setting;
        private List<FrequencyDistributionItem> frequencyResults;
        /// <summary>
        /// Every dynamic member name that resolved to a bin, stored once each.
        /// RefreshAllFrequencyResults replays these names as change notifications.
        /// </summary>
        private List<string> dynamicBindingNames = new List<string>();
        private ResultGridAreaViewModel parent;
        private Guid id;
        private ResourceMapper caption;
        private Color color;
        private bool isSelected;
        private MelmevoCommand changeColourCommand;
        /// <summary>
        /// Set after the first colour picked in the dialog, so the default colour is handed back to
        /// the provider only on that first custom pick.
        /// </summary>
        private bool customColour;
        private List<GraphDataSeries> graphDataSeriesList;
        /// <summary>
        /// The channel last passed to AddTimeElapsedOrDistanceTravelled. AddFrequencyValue uses it
        /// to convert bin bounds to user units for captions, so it must be assigned before that
        /// method builds a caption.
        /// </summary>
        private ChannelInfo captionValueChannel;

        public FrequencyDistributionResult(int run, FrequencyDistributionSetting setting, LineResult? startLine, ResultGridAreaViewModel parent)
        {
            this.id = Guid.NewGuid();
            this.Run = run;
            this.setting = setting;
            this.StartLine = startLine;
            this.parent = parent;
            this.frequencyResults = new List<FrequencyDistributionItem>();
            // The caption text comes from the resource named TestName, formatted with the run
            // number.
            this.caption = new ResourceMapper(typeof(Properties.Resources), "TestName", new object[] { run });
        }

        public override bool TryGetMember(GetMemberBinder binder, out object result)
        {
            var bindingName = binder.Name;
            var from = 0d;
            var to = 0d;

            // Names the helper cannot parse still return true with a null result, so a binding to
            // an unknown name yields null instead of a missing-member failure.
            if (FrequencyDistributionHelper.Instance.ResolveBindingPropertyName(bindingName, out from, out to))
            {
                if (!this.dynamicBindingNames.Contains(bindingName))
                {
                    this.dynamicBindingNames.Add(bindingName);
                }

                // The parsed range is matched by exact double equality, so the helper must produce
                // the same rounded bounds that the add methods stored.
                result = this.GetFrequencyValue(from, to);
            }
            else
            {
                result = null;
            }

            return true;
        }

        /// <summary>
        /// Returns every bin as (lower bound, upper bound, caption), in base units and sorted by
        /// lower bound.
        /// </summary>
        internal List<(double, double, string)> GetColumnRanges()
        {
            return this.frequencyResults.Select(c => (c.FromValInBaseUnit, c.ToValInBaseUnit, c.Caption)).OrderBy(d => d.Item1).ToList();
        }

        /// <summary>
        /// Finds the bin with exactly these bounds and wraps its value in a type chosen by the
        /// parent's distribution type. Returns null when no bin matches.
        /// </summary>
        internal IMelmevoData GetFrequencyValue(double from, double to)
        {
            IMelmevoData result = null;
            foreach (var item in this.frequencyResults)
            {
                if (item.FromValInBaseUnit == from && item.ToValInBaseUnit == to)
                {
                    // The wrapper type follows the parent's setting, not anything stored on the
                    // bin. A distribution type outside these cases leaves the result null.
                    switch (this.parent.Parent.MySetting.FrequencyDistributionType)
                    {
                        case eFrequencyDistributionType.TimeSpent:
                            {
                                result = (TimeAlwaysInSeconds)item.FrequencyValue;
                                break;
                            }

                        case eFrequencyDistributionType.DistanceTravelled:
                            {
                                result = (DistanceMetres)item.FrequencyValue;
                                break;
                            }

                        case eFrequencyDistributionType.Count:
                        case eFrequencyDistributionType.AtTimeInterval:
                        case eFrequencyDistributionType.AtDistanceInterval:
                            {
                                result = (IntegerDataWithoutUnit)item.FrequencyValue;
                                break;
                            }
                    }

                    break;
                }
            }

            // Percentage mode divides by the total of all bins. For example, bins holding 2, 3 and
            // 5 make the first one 2 * 100 / 10 = 20. A missing bin stays null rather than
            // becoming 0%.
            if (this.setting.Mode == eFrequencyDistributionMode.Percentage && result != null)
            {
                var sum = this.frequencyResults.Sum(c => c.FrequencyValue);
                return (DataWithoutUnit)(Convert.ToDouble(result) * 100.0 / sum);
            }

            return result;
        }

        /// <summary>
        /// Counts one sample. It applies the offset, then the absolute flag, then rounding to the
        /// user's unit precision. It then increments the bin that contains the value, creating the
        /// bin with count 1 on the first hit.
        /// </summary>
        internal void AddFrequency(ChannelInfo valueChannel, double channelvalueInbaseUnit)
        {
            channelvalueInbaseUnit += this.setting.OffsetInBaseUnit;
            if (this.setting.Absolute)
            {
                channelvalueInbaseUnit = Math.Abs(channelvalueInbaseUnit);
            }

            channelvalueInbaseUnit = CommonFunctions.Instance.RoundValueBasedOnUserUnitSettings(channelvalueInbaseUnit, valueChannel);
            // With an interval of 5, a value of 12 gives 12 / 5 = 2.4, so the floor is 2, the
            // ceiling is 3, and the bin runs from 10 to 15.
            var from = Math.Floor(channelvalueInbaseUnit / this.setting.IntervalInBaseUnit);
            var to = Math.Ceiling(channelvalueInbaseUnit / this.setting.IntervalInBaseUnit);

            // A value exactly on a boundary gives equal floor and ceiling. Bumping the upper index
            // puts 10 into the bin from 10 to 15, so a boundary always belongs to the bin above
            // it.
            if (from == to)
            {
                to++;
            }

            var lowerStep = from * this.setting.IntervalInBaseUnit;
            var upperStep = to * this.setting.IntervalInBaseUnit;
            // The bounds are rounded the same way on every call so that the exact-equality Find
            // below locates the same bin again.
            lowerStep = CommonFunctions.Instance.RoundValueBasedOnUserUnitSettings(lowerStep, valueChannel);
            upperStep = CommonFunctions.Instance.RoundValueBasedOnUserUnitSettings(upperStep, valueChannel);

            // The caption shows both bounds in the user's unit, rounded to 3 decimals.
            var caption = Math.Round(CommonFunctions.Instance.ConvertToUserUnit(lowerStep, valueChannel), 3) + "-" + Math.Round(CommonFunctions.Instance.ConvertToUserUnit(upperStep, valueChannel), 3);
            var item = this.frequencyResults.Find(c => c.FromValInBaseUnit == lowerStep && c.ToValInBaseUnit == upperStep);
            if (item == null)
            {
                this.frequencyResults.Add(new FrequencyDistributionItem() { FromValInBaseUnit = lowerStep, ToValInBaseUnit = upperStep, FrequencyValue = 1, Caption = caption });
            }
            else
            {
                item.FrequencyValue += 1;
            }
        }

        /// <summary>
        /// Adds one step's time or distance to the bins holding the previous and current channel
        /// values. The amount is split in proportion to how far each value lies inside its own bin.
        /// </summary>
        internal void AddTimeElapsedOrDistanceTravelled(eFrequencyDistributionType frequencyDistributionType, ChannelInfo valueChannel, double channelvalueInbaseUnit, double previousChannelvalueInBaseUnit, double timeElapsedInSecondsOrDistanceTravelledInMetres)
        {
            this.captionValueChannel = valueChannel;
            // Both samples get the offset here, but unlike AddFrequency there is no absolute value
            // and no rounding of the samples. Negative bins are folded later, in
            // AddFrequencyValue.
            channelvalueInbaseUnit += this.setting.OffsetInBaseUnit;
            previousChannelvalueInBaseUnit += this.setting.OffsetInBaseUnit;

            var from = Math.Floor(channelvalueInbaseUnit / this.setting.IntervalInBaseUnit);
            var to = Math.Ceiling(channelvalueInbaseUnit / this.setting.IntervalInBaseUnit);

            if (from == to)
            {
                to++;
            }

            var lowerStep = from * this.setting.IntervalInBaseUnit;
            var upperStep = to * this.setting.IntervalInBaseUnit;

            var from1 = Math.Floor(previousChannelvalueInBaseUnit / this.setting.IntervalInBaseUnit);
            var to1 = Math.Ceiling(previousChannelvalueInBaseUnit / this.setting.IntervalInBaseUnit);

            if (from1 == to1)
            {
                to1++;
            }

            var previousLowerStep = from1 * this.setting.IntervalInBaseUnit;
            var previousUpperStep = to1 * this.setting.IntervalInBaseUnit;
            lowerStep = CommonFunctions.Instance.RoundValueBasedOnUserUnitSettings(lowerStep, valueChannel);
            upperStep = CommonFunctions.Instance.RoundValueBasedOnUserUnitSettings(upperStep, valueChannel);
            previousLowerStep = CommonFunctions.Instance.RoundValueBasedOnUserUnitSettings(previousLowerStep, valueChannel);
            previousUpperStep = CommonFunctions.Instance.RoundValueBasedOnUserUnitSettings(previousUpperStep, valueChannel);

            // The rounding precision comes from the parent setting's distribution type, not from
            // the frequencyDistributionType argument.
            var decimalPlace = this.parent.Parent.MySetting.FrequencyDistributionType == eFrequencyDistributionType.TimeSpent ? FormatOptions.Instance.TimeAlwaysInSeconds.DecimalPlaces : FormatOptions.Instance.Distance.DecimalPlaces;

            // When both samples share a bin, the whole step goes to that bin.
            if (lowerStep == previousLowerStep)
            {
                timeElapsedInSecondsOrDistanceTravelledInMetres = Math.Round(timeElapsedInSecondsOrDistanceTravelledInMetres, decimalPlace);
                this.AddFrequencyValue(frequencyDistributionType, lowerStep, upperStep, timeElapsedInSecondsOrDistanceTravelledInMetres, this.setting.Absolute);
            }
            else if (previousLowerStep < lowerStep)
            {
                // Rising case, split by linear interpolation. With an interval of 10, a previous
                // value of 8, a current value of 12 and a 1 s step, the current bin gets (12 - 10)
                // / 4 = 0.5 s and the previous bin gets (10 - 8) / 4 = 0.5 s. Only these two bins
                // receive a share.
                var currentStepTimeToAdd = (channelvalueInbaseUnit - lowerStep) / (channelvalueInbaseUnit - previousChannelvalueInBaseUnit);
                var timeInSecondsToAdd = Math.Round(timeElapsedInSecondsOrDistanceTravelledInMetres * currentStepTimeToAdd, decimalPlace);
                // A share that rounds to zero is skipped, so no empty bin is created.
                if (timeInSecondsToAdd != 0)
                {
                    this.AddFrequencyValue(frequencyDistributionType, lowerStep, upperStep, timeInSecondsToAdd, this.setting.Absolute);
                }

                var previousStepTimeToAdd = (previousUpperStep - previousChannelvalueInBaseUnit) / (channelvalueInbaseUnit - previousChannelvalueInBaseUnit);
                var previousStepTimeToAddInSeconds = Math.Round(timeElapsedInSecondsOrDistanceTravelledInMetres * previousStepTimeToAdd, decimalPlace);
                if (previousStepTimeToAddInSeconds != 0)
                {
                    this.AddFrequencyValue(frequencyDistributionType, previousLowerStep, previousUpperStep, previousStepTimeToAddInSeconds, this.setting.Absolute);
                }
            }
            else
            {
                // The falling case mirrors the rising one. The current bin gets the gap from the
                // current value up to its upper bound, and the previous bin gets the gap from its
                // lower bound down to the previous value, each divided by the total change.
                var currentStepTimeToAdd = (upperStep - channelvalueInbaseUnit) / (previousChannelvalueInBaseUnit - channelvalueInbaseUnit);
                var timeInSecondsToAdd = Math.Round(timeElapsedInSecondsOrDistanceTravelledInMetres * currentStepTimeToAdd, decimalPlace);
                if (timeInSecondsToAdd != 0)
                {
                    this.AddFrequencyValue(frequencyDistributionType, lowerStep, upperStep, timeInSecondsToAdd, this.setting.Absolute);
                }

                var previousStepTimeToAdd = (previousChannelvalueInBaseUnit - previousLowerStep) / (previousChannelvalueInBaseUnit - channelvalueInbaseUnit);
                var previousStepTimeToAddInSeconds = Math.Round(timeElapsedInSecondsOrDistanceTravelledInMetres * previousStepTimeToAdd, decimalPlace);
                if (previousStepTimeToAddInSeconds != 0)
                {
                    this.AddFrequencyValue(frequencyDistributionType, previousLowerStep, previousUpperStep, previousStepTimeToAddInSeconds, this.setting.Absolute);
                }
            }
        }

        /// <summary>
        /// Adds an amount to the bin with exactly these bounds, creating the bin when none exists.
        /// </summary>
        private void AddFrequencyValue(eFrequencyDistributionType? frequencyDistributionType, double categoryLowerVal, double categoryUpperVal, double frequency, bool absolute)
        {
            // With absolute set, a negative bin is folded onto its positive mirror. For example,
            // -10 to -5 becomes 5 to 10; the ends are swapped so the lower bound stays the smaller
            // one.
            if (absolute && categoryLowerVal < 0)
            {
                var temp = categoryLowerVal;
                categoryLowerVal = Math.Abs(categoryUpperVal);
                categoryUpperVal = Math.Abs(temp);
            }

            var item = this.frequencyResults.Find(c => c.FromValInBaseUnit == categoryLowerVal && c.ToValInBaseUnit == categoryUpperVal);
            if (item == null)
            {
                string caption = null;
                // Only the TimeSpent and DistanceTravelled types get a caption. For any other type
                // the new bin's caption is null.
                if (frequencyDistributionType == eFrequencyDistributionType.TimeSpent)
                {
                    caption = Math.Round(CommonFunctions.Instance.ConvertToUserUnit(categoryLowerVal, this.captionValueChannel), 3) + "-" + Math.Round(CommonFunctions.Instance.ConvertToUserUnit(categoryUpperVal, this.captionValueChannel), 3);
                }
                else if (frequencyDistributionType == eFrequencyDistributionType.DistanceTravelled)
                {
                    caption = Math.Round(CommonFunctions.Instance.ConvertToUserUnit(categoryLowerVal, this.captionValueChannel), 3) + "-" + Math.Round(CommonFunctions.Instance.ConvertToUserUnit(categoryUpperVal, this.captionValueChannel), 3);
                }

                this.frequencyResults.Add(new FrequencyDistributionItem() { Caption = caption, FromValInBaseUnit = categoryLowerVal, ToValInBaseUnit = categoryUpperVal, FrequencyValue = frequency });
            }
            else
            {
                item.FrequencyValue += frequency;
            }
        }

        public int Run { get; }

        /// <summary>
        /// Brush is derived from the colour, so the setter raises a change for Brush as well.
        /// </summary>
        public Color Color
        {
            set
            {
                if (this.color != value)
                {
                    this.color = value;
                    this.PropertyChanged.Raise(this, nameof(this.Color));
                    this.PropertyChanged.Raise(this, nameof(this.Brush));
                }
            }

            get
            {
                return this.color;
            }
        }

        public Brush Brush
        {
            get
            {
                // A new brush is built on every read.
                return new SolidColorBrush(this.color);
            }
        }

        public string Caption
        {
            get
            {
                return this.caption.Text;
            }
        }

        public bool IsAggregateRegion
        {
            get
            {
                return false;
            }
        }

        internal FrequencyDistributionSetting FrequrncyDistributionSetting { get => this.setting; }

        public Guid Id
        {
            get
            {
                return this.id;
            }
        }

        public string SessionKey { get => this.parent.SessionKey; }

        internal LineResult? StartLine { get; }

        internal LineResult? EndLine { get; set; }

        /// <summary>
        /// Selecting takes the provider's next default colour, and deselecting hands the current
        /// colour back to the provider.
        /// </summary>
        public bool IsSelected
        {
            set
            {
                if (this.isSelected != value)
                {
                    this.isSelected = value;
                    if (this.isSelected)
                    {
                        this.Color = this.setting.ColourProvider.NextDefaultColor;
                    }
                    else
                    {
                        this.setting.ColourProvider.ColorGivenBack = this.Color;
                    }

                    this.PropertyChanged.Raise(this, nameof(this.IsSelected));
                }
            }

            get
            {
                return this.isSelected;
            }
        }

        public MelmevoCommand ChangeColourCommand
        {
            get
            {
                if (this.changeColourCommand == null)
                {
                    this.changeColourCommand = new Melmevo.Core.Win.MelmevoCommand(this.ChangeColour, this.CanChangeColour);
                }

                return this.changeColourCommand;
            }
        }

        private bool CanChangeColour(object parameter)
        {
            return true;
        }

        /// <summary>
        /// Opens a Windows Forms colour dialog seeded with the current colour. If the dialog is
        /// cancelled, nothing changes.
        /// </summary>
        private void ChangeColour(object parameter)
        {
            var colordLg = new System.Windows.Forms.ColorDialog();
            colordLg.Color = System.Drawing.Color.FromArgb(this.Color.A, this.Color.R, this.Color.G, this.Color.B);
            if (colordLg.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                if (!this.customColour)
                {
                    var defColor = this.Color;
                    this.setting.ColourProvider.ColorGivenBack = defColor;
                }

                this.Color = Color.FromArgb(colordLg.Color.A, colordLg.Color.R, colordLg.Color.G, colordLg.Color.B);
                this.customColour = true;
            }
        }

        public string RowHeaderForClipBoard => this.Run.ToString();

        /// <summary>
        /// For example, a session key S, a setting id G and run 3 give "S_G_3".
        /// </summary>
        public string GraphSeriesKey => string.Concat(this.SessionKey, "_", this.FrequrncyDistributionSetting.Id, "_", this.Run);

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raises a change for every bin name the grid has read, so bound cells fetch their values
        /// again. For a selected run it then toggles the selection off and on, which returns the
        /// colour and takes the provider's next default. Finally it restores the saved colour.
        /// </summary>
        internal void RefreshAllFrequencyResults()
        {
            this.dynamicBindingNames.ForEach(c =>
            {
                this.PropertyChanged.Raise(this, c);
            });
            var test = this.isSelected;
            var dcolor = this.color;
            if (test)
            {
                this.IsSelected = false;
                this.IsSelected = test;
                this.Color = dcolor;
            }
        }

        /// <summary>
        /// Exposes the live list rather than a copy, so a caller that changes it changes this
        /// result's bins.
        /// </summary>
        internal List<FrequencyDistributionItem> FrequencyResults
        {
            get => this.frequencyResults;
        }

        public List<GraphDataSeries> GraphDataSeriesList
        {
            get => this.graphDataSeriesList;
            set
            {
                if (this.graphDataSeriesList != value)
                {
                    this.graphDataSeriesList = value;
                    this.PropertyChanged.Raise(this, nameof(this.GraphDataSeriesList));
                }
            }
        }
    }
}
