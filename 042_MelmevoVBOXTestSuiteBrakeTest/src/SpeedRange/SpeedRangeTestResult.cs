/*
 * Speed-range run result. It adds an AMS distance column and colours the accuracy footer's
 * distance cell against the Accuracy setting.
 */
using Melmevo.Core;
using Melmevo.DataSource;
using Melmevo.VBOXTestSuite.BrakeTest.Properties;

using Melmevo.VBOXTestSuite.PluginBase;
using Melmevo.VBOXTestSuite.PluginBase.MultipleRunsTest;

using System;
using System.Windows.Media;

namespace Melmevo.VBOXTestSuite.BrakeTest.SpeedRange
{
    public class SpeedRangeTestResult : TestResultBase
    {
        /// <summary>
        /// Shown as result column 60 with a localized caption. The setter raises a change notice
        /// only when the value actually changes.
        /// </summary>
        [ResultColumn(60)]
        [LocalizableDescription("amsDistance", typeof(Resources))]
        public DistanceMetres? AMSDistance
        {
            get
            {
                return this.amsDistance;
            }

            set
            {
                if (this.amsDistance != value)
                {
                    this.amsDistance = value;
                    this.OnPropertyChanged(nameof(this.AMSDistance));
                }
            }
        }

        /// <summary>
        /// Colours the distance cell of the accuracy row.
        /// </summary>
        /// <param name="column">Grid Column.</param>
        /// <returns>Aggregated Row colour.</returns>
        protected override Brush GetBackroundColourOfColumn(GridColumnInfo column)
        {
            {
                var value = this.GetPropertyValueForDynamicColumn(column.PropertyName);

                // Only the accuracy footer's Distance cell is coloured here. It is dark orange
                // with no value, red when the figure reaches Accuracy, and lime green below it;
                // for example, 2.5 against a threshold of 3 is green and 3.0 is red. The settings
                // are reached through parent.Parent, which must be the
                // SpeedRangeBrakeTestViewModel.
                if (this.IsAccuracyFooterRow && column.PropertyName == nameof(this.Distance))
                {
                    if (value == null)
                    {
                        return Brushes.DarkOrange;
                    }

                    return Convert.ToDouble(value) >= ((SpeedRangeBrakeTestSettings)((SpeedRangeBrakeTestViewModel)this.parent.Parent).MySetting).Accuracy ? Brushes.Red : Brushes.LimeGreen;
                }
            }

            return base.GetBackroundColourOfColumn(column);
        }
    }
}
