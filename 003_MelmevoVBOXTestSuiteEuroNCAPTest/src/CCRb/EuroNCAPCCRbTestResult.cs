using System;
using Melmevo.Core;
using Melmevo.DataSource;
using Melmevo.TestConditions;
using Melmevo.VBOXTestSuite.EuroNCAPTest.Properties;
using Melmevo.VBOXTestSuite.PluginBase;
using Melmevo.VBOXTestSuite.PluginBase.MultipleRunsTest;

namespace Melmevo.VBOXTestSuite.EuroNCAPTest.CCRb
{
    /// <summary>
    /// The results for a multiple runs EuroNCAP.
    /// </summary>
    /// <seealso cref="NotificationObject" />
    public class EuroNCAPCCRbTestResult : EuroNCAPTestResultBase
    {
        /// <summary>
        /// The range at start
        /// </summary>
        private DistanceMetres? rangeAtStart;

        /// <summary>
        /// The event decel maximum min
        /// </summary>
        private AccelerationG? evtDecelMaxMin;

        /// <summary>
        /// The event decel maximum minimum temporary
        /// </summary>
        private AccelerationG? evtDecelMaxMinTemp;

        /// <summary>
        /// Gets or sets the range at start.
        /// </summary>
        /// <value>
        /// The range at start.
        /// </value>
        [LocalizableDescription(nameof(Resources.RangeAtStartColumnCaption), typeof(Resources))]
        [ResultColumn(2)]
        public DistanceMetres? RangeAtStart
        {
            get
            {
                return this.rangeAtStart;
            }

            set
            {
                // The event is raised only on a real change, so assigning the same value again
                // does not refresh bound views.
                if (this.rangeAtStart != value)
                {
                    this.rangeAtStart = value;
                    this.OnPropertyChanged(nameof(this.RangeAtStart));
                }
            }
        }

        /// <summary>
        /// Gets or sets the ETV decel minimum.
        /// </summary>
        /// <value>
        /// The ETV decel minimum.
        /// </value>
        [LocalizableDescription(nameof(Resources.EVTDecelColumnCaption), typeof(Resources))]
        [ResultColumn(200)]
        public AccelerationG? EVTDecelMaxMin
        {
            get
            {
                return this.evtDecelMaxMin;
            }

            set
            {
                if (this.evtDecelMaxMin != value)
                {
                    this.evtDecelMaxMin = value;
                    this.OnPropertyChanged(nameof(this.EVTDecelMaxMin));
                }
            }
        }

        /// <summary>
        /// Gets the VUT vehicle constant speed.
        /// </summary>
        /// <value>
        /// The VUT vehicle constant speed.
        /// </value>
        protected override SpeedKilometresPerHour? VUTVehicleConstantSpeed
        {
            // The tested vehicle is held at a constant 50 km/h for this test.
            get { return 50; }
        }

        /// <summary>
        /// Called when [TAEB start reached].
        /// </summary>
        /// <param name="lineResult">The line result.</param>
        protected internal override void TAEBStartReached(EuroNCAPLineResultBase lineResult)
        {
            base.TAEBStartReached(lineResult);
            var aMinMaxValue = lineResult.GetMinMaxValueFromStartOfTest("Accel-tg1").Value;
            double maxValue = aMinMaxValue.Item2;
            double minValue = aMinMaxValue.Item1;
            // The sample with the larger magnitude is kept with its sign. For example, min -0.82
            // and max 0.10 give -0.82. The value is held here and only published when the end is
            // reached.
            this.evtDecelMaxMinTemp = (AccelerationG)(Math.Abs(minValue) > Math.Abs(maxValue) ? minValue : maxValue);
        }

        /// <summary>
        /// Called when [TAEB end reached].
        /// </summary>
        /// <param name="lineResult">The line result.</param>
        protected internal override void TAEBEndReached(EuroNCAPLineResultBase lineResult)
        {
            base.TAEBEndReached(lineResult);
            // Publishes the value captured at the start, then clears it. A second end without a
            // new start therefore sets the column to null.
            this.EVTDecelMaxMin = this.evtDecelMaxMinTemp;
            this.evtDecelMaxMinTemp = null;
        }

        /// <summary>
        /// Called when [FCW signal received].
        /// </summary>
        /// <param name="lineResult">The line result.</param>
        internal override void RecievedFCWSignal(EuroNCAPLineResultBase lineResult)
        {
            base.RecievedFCWSignal(lineResult);
            // The peak is taken from the start of the test up to this moment. The same "Accel-tg1"
            // channel name must be used in the start handler so that both readings agree.
            var aMinMaxValue = lineResult.GetMinMaxValueFromStartOfTest("Accel-tg1").Value;
            double maxValue = aMinMaxValue.Item2;
            double minValue = aMinMaxValue.Item1;
            // This goes through the property, so a change notification is raised for bound views.
            this.EVTDecelMaxMin = (AccelerationG)(Math.Abs(minValue) > Math.Abs(maxValue) ? minValue : maxValue);
        }

        /// <summary>
        /// Called when [validate result].
        /// </summary>
        protected override void OnValidateResult()
        {
            base.OnValidateResult();
            // Flags the start range only when it lies more than 0.5 m from both 12 m and 40 m. For
            // example, 11.6 m or 40.4 m passes and 13 m fails. A null range is never flagged.
            if (this.RangeAtStart.HasValue && (Math.Abs(12 - (double)this.RangeAtStart.Value) > 0.5 && Math.Abs(40 - (double)this.RangeAtStart.Value) > 0.5))
            {
                this.AddFailedColumn(nameof(this.RangeAtStart));
            }
        }

        /// <summary>
        /// Called when [result recieved].
        /// </summary>
        /// <param name="setup">The setup.</param>
        /// <param name="result">The result.</param>
        protected override void OnResultRecieved(ITestSetup setup, ITestResult result)
        {
            base.OnResultRecieved(setup, result);
            // The value at the test start is read from the "SourceTargetRange" channel.
            // OnValidateResult checks it against 12 m and 40 m.
            this.RangeAtStart = (DistanceMetres)this.GetValueAtStartOfTest("SourceTargetRange").Value;
        }
    }
}
