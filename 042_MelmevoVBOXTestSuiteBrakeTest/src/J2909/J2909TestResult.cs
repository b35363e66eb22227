/*
 * Holds one run's results for a J2909 brake test: start speed, time, uncorrected and corrected
 * distance, plus three late-bound columns for brake force, brake rate and temperature. When a
 * result arrives, OnResultRecieved fills start speed and corrected distance. Unless the brake
 * trigger channel mode is set, it also checks the start channel's rate in this run's validation
 * stage row against fixed bounds and keeps that verdict for the BrakeRate column. OnValidateResult
 * then marks failed columns for start speed, brake force, brake rate and brake temperatures.
 * GetLateBindingPropertyValue serves the three late-bound columns by their keys.
 */
using System;

using Melmevo.Core;
using Melmevo.DataSource;
using Melmevo.TestConditions;
using Melmevo.VBOXTestSuite.BrakeTest.Properties;
using Melmevo.VBOXTestSuite.PluginBase;
using Melmevo.VBOXTestSuite.PluginBase.MultipleRunsTest;

namespace Melmevo.VBOXTestSuite.BrakeTest.J2909
{
    public class J2909TestResult : TestRunResultBase
    {
        /// <summary>
        /// Keys of the late-bound columns, matched in GetLateBindingPropertyValue and passed to
        /// AddFailedDynamicColumn.
        /// </summary>
        internal const string BrakeForceAtColumnKey = "BrakeForceAt";
        internal const string BrakeRateColumnKey = "BrakeRate";
        internal const string TemperatureColumnKey = "Temperature";

        /// <summary>
        /// The brake rate check passes only when the rate's minimum is at least 6000 and its
        /// maximum is at most 12000.
        /// </summary>
        private const double MininumForceInValidationPeriodInN = 6000;
        private const double MaximumForceInValidationPeriodInN = 12000;

        private SpeedKilometresPerHour? startSpeed;
        private TimeAlwaysInSeconds? time;
        private DistanceMetres? distance;
        private DistanceMetres? correctedDistance;
        /// <summary>
        /// Null leaves the brake force check out of OnValidateResult; any value of 667 or less
        /// fails it.
        /// </summary>
        internal DataWithoutUnit? brakeForceAt;
        /// <summary>
        /// Pass or Fail text set only by SetBrakeRatePassFail; brakeRatePassed holds the same
        /// verdict as a bool for validation.
        /// </summary>
        private string brakeRate;
        private bool brakeRatePassed;
        private string temperature;

        [LocalizableDescription("StartSpeed", typeof(PluginBase.Properties.Resources))]
        [ResultColumn(1, null)]
        public SpeedKilometresPerHour? StartSpeed
        {
            get => startSpeed;
            set
            {
                // Change is raised only when the value differs, so assigning the same value again
                // notifies nothing.
                if (startSpeed != value)
                {
                    startSpeed = value;
                    OnPropertyChanged(nameof(StartSpeed));
                }
            }
        }

        [LocalizableDescription("Time", typeof(PluginBase.Properties.Resources))]
        [ResultColumn(10, TestResultColumnContent.TestTime)]
        public TimeAlwaysInSeconds? Time
        {
            get => time;
            set
            {
                if (time != value)
                {
                    time = value;
                    OnPropertyChanged(nameof(Time));
                }
            }
        }

        [LocalizableDescription(nameof(Resources.UncorrectedDistance), typeof(Resources))]
        [ResultColumn(20, TestResultColumnContent.DistanceTravelled)]
        public DistanceMetres? Distance
        {
            get => distance;
            set
            {
                if (distance != value)
                {
                    distance = value;
                    OnPropertyChanged(nameof(Distance));
                }
            }
        }


        [LocalizableDescription(nameof(Resources.SpdCorDist), typeof(Resources))]
        [ResultColumn(30, null)]
        public DistanceMetres? CorrectedDistance
        {
            get => correctedDistance;
            set
            {
                if (correctedDistance != value)
                {
                    correctedDistance = value;
                    OnPropertyChanged(nameof(CorrectedDistance));
                }
            }
        }

        /// <summary>
        /// Scales the corrected distance by the ratio of actual to specified friction coefficient,
        /// leaving a fixed part of 0.025 times the transition speed unscaled. For example, dCorr
        /// 40, vTrans 100, PFCAct 0.9 and PFCSpec 1.0 give (40 − 2.5) × 0.9 + 2.5 = 36.25. It
        /// returns NaN when the actual coefficient is NaN or zero after the fallback, or when the
        /// specified one is zero.
        /// </summary>
        internal double GetSurfaceCorrectedDistance()
        {
            var session = (J2909BrakeTestSessionData)parent.SessionData;
            var settings = (J2909BrakeTestSettings)parent.Parent.MySetting;
            double pfcAct = session.PFCAct;
            // A zero measured coefficient falls back to the calculated one.
            if (pfcAct == 0)
            {
                pfcAct = session.PFCActCalculated;
            }
            if (!double.IsNaN(pfcAct) && pfcAct != 0 && session.PFCSpec != 0)
            {
                double pfcSpec = session.PFCSpec;
                // Requires CorrectedDistance to be set, as OnResultRecieved does; reading Value on
                // null throws.
                var dCorr = CorrectedDistance.Value;
                double cDefFric = 0.025;
                var vTrans = settings.CorrectedDistanceStartSpeed;
                return ((dCorr - cDefFric * vTrans) * (pfcAct / pfcSpec)) + cDefFric * vTrans;
            }
            return double.NaN;
        }


        /// <summary>
        /// Keeps the verdict both as a bool for OnValidateResult and as the Pass or Fail text shown
        /// in the BrakeRate column.
        /// </summary>
        internal void SetBrakeRatePassFail(bool passed)
        {
            brakeRatePassed = passed;
            if (passed)
            {
                brakeRate = Resources.Pass;
            }
            else
            {
                brakeRate = Resources.Fail;
            }
        }

        /// <summary>
        /// Stays null until OnValidateResult runs with a parent.
        /// </summary>
        internal string Temperature => temperature;

        protected override void OnResultRecieved(ITestSetup setup, ITestResult result)
        {
            base.OnResultRecieved(setup, result);
            StartSpeed = result.StartOfTest.SpeedKmh;
            CorrectedDistance = (DistanceMetres)GetCorrectedDistance();

            // With no parent, settings is null; the parent check below short-circuits before
            // settings is used.
            var settings = (J2909BrakeTestSettings)parent?.Parent.MySetting;
            if (parent != null && !settings.IsBrakeTriggerChannel)
            {
                // If number of runs is higher than validation rows then add row
                var vm = (J2909BrakeTestViewModel)parent.Parent;
                bool passed;
                // Run counts from 1. Run 3 with two rows appends a new empty row, and the rate
                // check fails for it.
                if (Run > vm.ValidationStageResults.Count)
                {
                    // Add new row
                    var row = new J2909TestResult();
                    passed = false;
                    vm.ValidationStageResults.Add(row);
                }
                else
                {
                    // If row need to be re-added
                    if (vm.ValidationStageResults.Count > Run)
                    {
                        // Remove rows so that last row is the row to update
                        while(vm.ValidationStageResults.Count > Run)
                        {
                            // Removing the second-to-last row each time keeps the last row and
                            // leaves it at index Run − 1. For example, with 5 rows and Run 3,
                            // index 3 and then index 2 are removed, leaving 3 rows.
                            vm.ValidationStageResults.RemoveAt(vm.ValidationStageResults.Count - 2);
                        }
                    }

                    // Get the min max rate
                    string channelName = settings.StartOnChannelToUse.ChannelName + "_rate";
                    // Item1 is taken as the maximum and Item2 as the minimum; a null result counts
                    // as a fail.
                    var minMax = vm.ValidationStageResults[Run - 1].GetMinMaxValueFromStartOfTest(channelName);
                    if (minMax != null)
                    {
                        double min = minMax.Value.Item2;
                        double max = minMax.Value.Item1;

                        passed = min >= MininumForceInValidationPeriodInN && max <= MaximumForceInValidationPeriodInN;
                    }
                    else
                    {
                        passed = false;
                    }
                }

                SetBrakeRatePassFail(passed);
            }
        }

        /// <summary>
        /// Resolves the three late-bound column keys here; any other name goes to the base class.
        /// </summary>
        protected override object GetLateBindingPropertyValue(string property_name)
        {
            switch (property_name)
            {
                case TemperatureColumnKey:
                    return temperature;
                case BrakeForceAtColumnKey:
                    return brakeForceAt;
                case BrakeRateColumnKey:
                    return brakeRate;
            }

            return base.GetLateBindingPropertyValue(property_name);
        }

        protected override void OnValidateResult()
        {
            base.OnValidateResult();

            if (parent != null)
            {
                var settings = (J2909BrakeTestSettings)parent.Parent.MySetting;
                // Start speed fails when it is more than 3 away from the configured start speed.
                // For example, 97 against 100 passes, but 96.9 fails. StartSpeed must not be null
                // here.
                if (Math.Abs(StartSpeed.Value - settings.CorrectedDistanceStartSpeed) > 3)
                {
                    AddFailedColumn(nameof(StartSpeed));
                }

                if (!settings.IsBrakeTriggerChannel) // Not applicable in brake trigger mode
                {
                    // Skipped when no brake force was set.
                    if (brakeForceAt != null && brakeForceAt.Value <= 667)
                    {
                        AddFailedDynamicColumn(BrakeForceAtColumnKey);
                    }
                    if (!brakeRatePassed)
                    {
                        AddFailedDynamicColumn(BrakeRateColumnKey);
                    }
                }

                // Temperature fails if any validation error is a channel failure on any configured
                // brake temperature channel. Null or empty channels are skipped, and the loop
                // stops at the first such error.
                bool tempPassed = true;
                foreach (var v in TestConditionResult.ValidationErrors)
                {
                    if (settings.RLBrakeTempChannel != null && !settings.RLBrakeTempChannel.IsEmpty &&
                        v.IsChannelValidationFailed(settings.RLBrakeTempChannel, Session))
                    {
                        tempPassed = false;
                        break;
                    }
                    if (settings.RRBrakeTempChannel != null && !settings.RRBrakeTempChannel.IsEmpty &&
                        v.IsChannelValidationFailed(settings.RRBrakeTempChannel, Session))
                    {
                        tempPassed = false;
                        break;
                    }
                    if (settings.FLBrakeTempChannel != null && !settings.FLBrakeTempChannel.IsEmpty &&
                        v.IsChannelValidationFailed(settings.FLBrakeTempChannel, Session))
                    {
                        tempPassed = false;
                        break;
                    }
                    if (settings.FRBrakeTempChannel != null && !settings.FRBrakeTempChannel.IsEmpty &&
                        v.IsChannelValidationFailed(settings.FRBrakeTempChannel, Session))
                    {
                        tempPassed = false;
                        break;
                    }
                }
                // The temperature text is set on each validation with a parent; only a failure
                // adds the failed column.
                if (tempPassed)
                {
                    temperature = Resources.Pass;
                }
                else
                {
                    temperature = Resources.Fail;
                    AddFailedDynamicColumn(TemperatureColumnKey);
                }
            }
        }
    }
}
