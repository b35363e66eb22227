/*
 * Holds one trigger brake run's result row. It adds start speed, corrected distance and AMS
 * distance columns to the shared result base. The start speed is taken from the start line when
 * the test is initialised, then refreshed when the result arrives. The speed channel is the
 * fallback if that value is zero. It also colours distance cells in the accuracy footer row
 * against the Accuracy setting.
 */
using System;
using Melmevo.DataSource;
using Melmevo.DataSource.VehicleChannels;
using Melmevo.FileRoutines;
using Melmevo.Geographic;
using Melmevo.Maths;
using Melmevo.Core;
using Melmevo.TestConditions;
using Melmevo.VBOXTestSuite.PluginBase;
using Melmevo.VBOXTestSuite.PluginBase.MultipleRunsTest;
using Melmevo.VBOXTestSuite.BrakeTest.Properties;
using System.Xml.Serialization;
using System.Windows.Media;

namespace Melmevo.VBOXTestSuite.BrakeTest.Trigger
{
    public class TriggerTestResult : TestResultBase
    {
        /// <summary>
        /// The ResultColumn numbers 1, 25 and 60 set the order of these columns among the grid's
        /// result columns.
        /// </summary>
        [LocalizableDescriptionAttribute(nameof(PluginBase.Properties.Resources.StartSpeed), typeof(PluginBase.Properties.Resources))]
        [ResultColumn(1, format: null, excludeFromAccuracy: false)]
        public SpeedKilometresPerHour? StartSpeed
        {
            get { return startSpeed; }
            set { if (startSpeed != value) { startSpeed = value; OnPropertyChanged(nameof(StartSpeed)); } }
        }
        private SpeedKilometresPerHour? startSpeed;

        /// <summary>
        /// The property name CorrectedDistance is also matched as a string in the service and in
        /// the colouring below.
        /// </summary>
        [LocalizableDescriptionAttribute(nameof(Resources.CorrectedDistance), typeof(Resources))]
        [ResultColumn(25, format: null, excludeFromAccuracy: false)]
        public DistanceMetres? CorrectedDistance
        {
            get { return correctedDistance; }
            set { if (correctedDistance != value) { correctedDistance = value; OnPropertyChanged(nameof(CorrectedDistance)); } }
        }
        private DistanceMetres? correctedDistance;

        [LocalizableDescriptionAttribute(nameof(Resources.amsDistance), typeof(Resources))]
        [ResultColumn(60, format: null, excludeFromAccuracy: false)]
        public DistanceMetres? AMSDistance
        {
            get { return amsDistance; }
            set { if (amsDistance != value) { amsDistance = value; OnPropertyChanged(nameof(AMSDistance)); } }
        }


        protected override void InitialiseTest(LineResult? startLine)
        {
            base.InitialiseTest(startLine);

            // Without a start line, StartSpeed keeps its previous value.
            if(startLine != null)
            {
                this.StartSpeed = startLine.Value.SpeedKmh;
            }

        }

        protected override void OnResultRecieved(ITestSetup setup, ITestResult result)
        {
            base.OnResultRecieved(setup, result);
            this.StartSpeed = result.StartOfTest.SpeedKmh;
            // A zero start speed in the result is replaced by the speed channel value at the start
            // of the test, if one exists.
            if (this.StartSpeed == 0)
            {
                double? speed = this.GetValueAtStartOfTest(VBoxChannel.Speed);
                if (speed != null)
                {
                    this.StartSpeed = (SpeedKilometresPerHour)speed.Value;
                }
            }

            double? csd = this.GetValueAtEndOfTest(VBoxChannel2.CentreLineDeviation);
            // CentreLineDeviation is only set when a value exists at the end of the test.
            if(csd != null)
            {
                this.CentreLineDeviation = (DistanceMetres)csd.Value;
            }
            // The corrected distance is recomputed every time a result is received.
            this.CorrectedDistance = (DistanceMetres)GetCorrectedDistance();
        }

        #region Protected Methods

        protected override System.Windows.Media.Brush GetBackroundColourOfColumn(GridColumnInfo column)
        {
            object val = GetPropertyValueForDynamicColumn(column.PropertyName);
            // Only footer cells for distance and corrected distance are coloured here; all other
            // cells use the base colouring.
            if (IsAccuracyFooterRow)
            {
                if(column.PropertyName == nameof(TriggerTestResult.Distance) || column.PropertyName == "CorrectedDistance")
                {
                    // An empty accuracy value shows dark orange, which happens when fewer than
                    // three runs are available.
                    if (val == null)
                        return Brushes.DarkOrange;
                    // The comparison is strict: with Accuracy 3, a value of 2.4 is green and 3.0
                    // is red.
                    if(Convert.ToDouble(val) < ((TriggerBrakeTestSettings)parent.Parent.MySetting).Accuracy)
                        return Brushes.LimeGreen;
                    return Brushes.Red; 
                }
            }
            return base.GetBackroundColourOfColumn(column);
        }

        #endregion
    

    }
}
