/*
 * Turns one TxPH test result, with its session and settings, into display-ready strings and
 * numbers for a report. Captions come straight from resources. Vehicle, weight and shift values
 * come from the session, thresholds and averaging come from the settings, and per-cycle figures
 * come from the test result, with missing values mapped to empty strings or 0. Speeds and
 * distances are converted to the user's units before they are returned. Dates are rebuilt from the
 * session creation date plus a day offset, seconds of day and an optional time zone offset. The
 * footer reads rows of the parent result grid, so that grid must hold rows when the footer is
 * read.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using Melmevo.Core;
using Melmevo.DataSource;
using Melmevo.LapTiming;
using Melmevo.VBOXTestSuite.PluginBase;
using Melmevo.VBOXTestSuite.PluginBase.MultipleRunsTest;
using Melmevo.VBOXTestSuite.TxPHTest.Properties;

namespace Melmevo.VBOXTestSuite.TxPHTest
{
    /// <summary>
    /// The report data class for the TxPH test.
    /// </summary>
    public class TxPhReportData : MultipleRunsReportDataBase<TxPHSessionData, TxPHTestSettings, TxPHTestResult, TxPHLineResult>
    {
        public TxPhReportData(ReportHeaderBase<TxPHSessionData, TxPHTestSettings> header, TxPHTestResult testResult, TxPHLineResult lineResult) :
            base(header, testResult, lineResult)
        {
        }

        /// <summary>
        /// Each Caption_ property returns the resource string of the same name, so the report can
        /// read localised labels as instance properties of this data object.
        /// </summary>
        public string Caption_All
        {
            get { return Properties.Resources.Caption_All; }
        }

        public string Caption_Ambient
        {
            get { return Properties.Resources.Caption_Ambient; }
        }

        public string Caption_AverageCycleSpeed
        {
            get { return Properties.Resources.Caption_AverageCycleSpeed; }
        }

        public string Caption_AverageCycleTime
        {
            get { return Properties.Resources.Caption_AverageCycleTime; }
        }

        public string Caption_AverageOver
        {
            get { return Properties.Resources.Caption_AverageOver; }
        }

        public string Caption_AverageRoundTripDistance
        {
            get { return Properties.Resources.Caption_AverageRoundTripDistance; }
        }

        public string Caption_AvgSpeed
        {
            get { return Properties.Resources.Caption_AvgSpeed; }
        }

        public string Caption_By
        {
            get { return Properties.Resources.Caption_By; }
        }

        public string Caption_Circuit
        {
            get { return Properties.Resources.Caption_Circuit; }
        }

        public string Caption_Cycle
        {
            get { return Properties.Resources.Caption_Cycle; }
        }

        public string Caption_DayShift
        {
            get { return Properties.Resources.Caption_DayShift; }
        }

        public string Caption_EmptyVehicleWeight
        {
            get { return Properties.Resources.Caption_EmptyVehicleWeight; }
        }

        public string Caption_EmptyWeightDistribution
        {
            get { return Properties.Resources.Caption_EmptyWeightDistribution; }
        }

        public string Caption_Fleet
        {
            get { return Properties.Resources.Caption_Fleet; }
        }

        public string Caption_Frequency
        {
            get { return Properties.Resources.Caption_Frequency; }
        }

        public string Caption_LoadedWeightDistribution
        {
            get { return Properties.Resources.Caption_LoadedWeightDistribution; }
        }

        public string Caption_LocalDateAndTime
        {
            get { return Properties.Resources.Caption_LocalDateAndTime; }
        }

        public string Caption_MaximumAverageCycleSpeed
        {
            get { return Properties.Resources.Caption_MaximumAverageCycleSpeed; }
        }

        public string Caption_NightShift
        {
            get { return Properties.Resources.Caption_NightShift; }
        }

        public string Caption_NumberOfCycles
        {
            get { return Properties.Resources.Caption_NumberOfCycles; }
        }

        public string Caption_NumberOfWheels
        {
            get { return Properties.Resources.Caption_NumberOfWheels; }
        }

        public string Caption_Occurrences
        {
            get { return Properties.Resources.Caption_Occurrences; }
        }

        public string Caption_Payload
        {
            get { return Properties.Resources.Caption_Payload; }
        }

        public string Caption_ReturnDist
        {
            get { return Properties.Resources.Caption_ReturnDist; }
        }

        public string Caption_ShiftStartTimes
        {
            get { return Properties.Resources.Caption_ShiftStartTimes; }
        }

        public string Caption_ShiftTemperatures
        {
            get { return Properties.Resources.Caption_ShiftTemperatures; }
        }

        public string Caption_Start
        {
            get { return Properties.Resources.Caption_Start; }
        }

        public string Caption_SummaryByCircuit
        {
            get { return Properties.Resources.Caption_SummaryByCircuit; }
        }

        public string Caption_SummaryOfInputs
        {
            get { return Properties.Resources.Caption_SummaryOfInputs; }
        }

        public string Caption_TableOfCycles
        {
            get { return Properties.Resources.Caption_TableOfCycles; }
        }

        public string Caption_TotalTimeOnCircuit
        {
            get { return Properties.Resources.Caption_TotalTimeOnCircuit; }
        }

        public string Caption_VehicleId
        {
            get { return Properties.Resources.Caption_VehicleId; }
        }

        public string Caption_VehicleSpecification
        {
            get { return Properties.Resources.Caption_VehicleSpecification; }
        }

        public string Caption_VehicleType
        {
            get { return Properties.Resources.Caption_VehicleType; }
        }

        public string Caption_WeightLoad
        {
            get { return Properties.Resources.Caption_WeightLoad; }
        }

        /// <summary>
        /// Builds a two-line title: first the formatted TxPH title with the fleet appended, then
        /// the vehicle specification and ID.
        /// </summary>
        public string ReportTitle
        {
            get
            {
                // A null fleet is treated as empty, so no " - " separator is appended to the first
                // line.
                string titleLine1 = Session.Fleet ?? string.Empty;
                string titleLine0 = string.Format(Properties.Resources.ReportTitle, TxPHTestViewModel.TxPhLetter) +
                                    (string.IsNullOrEmpty(titleLine1) ? string.Empty : " - " + titleLine1);
                // Joining with "|" and splitting with RemoveEmptyEntries drops whichever of
                // specification or ID is empty before rejoining with " - ". For example,
                // specification "A" and an empty ID give "A|", which splits to ["A"] and yields
                // "A" with no dangling separator, while "A" and "B" yield "A - B".
                string titleLine2 = string.Join(" - ", string.Join("|", new[] { Session.VehicleSpecification ?? string.Empty, Session.VehicleID ?? string.Empty }).Split(new[] { "|" }, StringSplitOptions.RemoveEmptyEntries));
                // When both the specification and the ID are empty, the second line is empty and
                // the title ends with a bare newline.
                return string.Join(Environment.NewLine, new[] { titleLine0, titleLine2 });
            }
        }

        [SuppressMessage("Microsoft.Globalization", "CA1305:SpecifyIFormatProvider", MessageId = "System.Int32.ToString", Justification = "In this context the two functions do the same")]
        public string ReportFooter
        {
            get
            {
                // The footer spans from the first run to the last real run in the parent grid,
                // shown with hour precision.
                var parentSession = TestResult.ParentGrid.Session;
                // Index 0 takes the first row whether or not it is an aggregate, while the end
                // uses the last row that is not an aggregate. Both calls throw if the grid has no
                // such rows.
                var run0 = TestResult.ParentGrid.ResultItems[0];
                var last = TestResult.ParentGrid.ResultItems.Last(c => !c.IsAggregateRow);
                // Start is creation midnight plus StartTime seconds plus StartDay days plus the
                // zone offset when present. For example, StartTime 3600 and StartDay 1 give 01:00
                // on the day after creation, before the offset is applied.
                DateTime time0 = parentSession.Session.GetCreationDateTime().Date;
                time0 = time0.AddSeconds((double)run0.StartTime);
                time0 = time0.AddDays(run0.StartDay);
                if (this.Session.TimeZoneOffSetInSeconds != null)
                {
                    time0 = time0.AddSeconds((double)this.Session.TimeZoneOffSetInSeconds);
                }

                // The end time is built the same way from the last non-aggregate row's EndTime and
                // EndDay.
                DateTime time1 = parentSession.Session.GetCreationDateTime().Date;
                time1 = time1.AddSeconds((double)last.EndTime);
                time1 = time1.AddDays(last.EndDay);
                if (this.Session.TimeZoneOffSetInSeconds != null)
                {
                    time1 = time1.AddSeconds((double)this.Session.TimeZoneOffSetInSeconds);
                }

                // Arguments are session title, start and end, in the order the resource format
                // expects. Each time prints to the hour only, so 14:35 appears as its date
                // followed by "14h".
                return string.Format(
                    Melmevo.VBOXTestSuite.TxPHTest.Properties.Resources.ReportFooter,
                    Session.SessionTitle,
                    time0.ToString("dd MMM yyyy HH") + "h",
                    time1.ToString("dd MMM yyyy HH") + "h");
            }
        }

        public string RunDate
        {
            get 
            {
                // Unlike the footer, no seconds of day are added here: the date is creation
                // midnight plus StartDay days plus the zone offset (0 when absent), formatted
                // without a time.
                DateTime runDate = TestResult.ParentGrid.Session.Session.GetCreationDateTime();
                runDate = runDate.Date;
                runDate = runDate.AddDays((double)this.TestResult.StartDay);
                runDate = runDate.AddSeconds(this.Session.TimeZoneOffSetInSeconds ?? 0);
                return runDate.ToString("dd MMM yyyy");
            }
        }

        public string RunTime
        {
            get { return this.TestResult.StartTime.ToString(TimeUnit.HoursMinutesSeconds); }
        }

        public string EmptyVehicleWeight
        {
            get
            {
                // The value and the unit are joined with a space. An unset weight gives an empty
                // string rather than a bare unit.
                if (this.Session.EmptyVehicleWeight.HasValue)
                {
                    return this.Session.EmptyVehicleWeight.Value.ToString() + " " + this.Session.WeightUnit;
                }

                return string.Empty;
            }
        }

        public string Payload
        {
            get
            {
                // Same rule as the empty vehicle weight: value, space and unit, or empty when
                // unset.
                if (this.Session.Payload.HasValue)
                {
                    return this.Session.Payload.Value.ToString() + " " + this.Session.WeightUnit;
                }

                return string.Empty;
            }
        }

        [SuppressMessage("Microsoft.Globalization", "CA1309:UseOrdinalStringComparison", Justification = "This makes no difference to the equality of strings")]
        public string EmptyWeightDistribution
        {
            get
            {
                // Each side that has a value adds a line such as "Front - 60%" ending in CRLF.
                // With only rear 40 set, the result is "Rear - 40%".
                string ret = string.Empty;
                if (this.Session.FrontEmptyVehicleDistribution.HasValue)
                {
                    ret += Melmevo.VBOXTestSuite.PluginBase.Properties.Resources.Front + " - " + this.Session.FrontEmptyVehicleDistribution.Value.ToString() + "%\r\n";
                }

                if (this.Session.RearEmptyVehicleDistribution.HasValue)
                {
                    ret += Melmevo.VBOXTestSuite.PluginBase.Properties.Resources.Rear + " - " + this.Session.RearEmptyVehicleDistribution.Value.ToString() + "%\r\n";
                }

                if (!string.IsNullOrEmpty(ret))
                {
                    // Strips the trailing CRLF left by the last appended line. This runs only when
                    // something was appended, so an empty result stays empty.
                    ret = ret.Substring(0, ret.Length - "\r\n".Length);
                }

                return ret;
            }
        }

        [SuppressMessage("Microsoft.Globalization", "CA1309:UseOrdinalStringComparison", Justification = "This makes no difference to the equality of strings")]
        public string LoadedWeightDistribution
        {
            get
            {
                // Same construction as the empty distribution, using the loaded front and rear
                // values.
                string ret = string.Empty;
                if (this.Session.FrontLoadedVehicleDistribution.HasValue)
                {
                    ret += Melmevo.VBOXTestSuite.PluginBase.Properties.Resources.Front + " - " + this.Session.FrontLoadedVehicleDistribution.Value.ToString() + "%\r\n";
                }

                if (this.Session.RearLoadedVehicleDistribution.HasValue)
                {
                    ret += Melmevo.VBOXTestSuite.PluginBase.Properties.Resources.Rear + " - " + this.Session.RearLoadedVehicleDistribution.Value.ToString() + "%\r\n";
                }

                if (!string.IsNullOrEmpty(ret))
                {
                    ret = ret.Substring(0, ret.Length - "\r\n".Length);
                }

                return ret;
            }
        }

        public string NumberOfWheels
        {
            // Always prints both front and rear lines, and unlike the distributions keeps the
            // trailing CRLF.
            get { return Melmevo.VBOXTestSuite.PluginBase.Properties.Resources.Front + " - " + this.Session.FrontNumberOfWheels.ToString() + "\r\n" + Melmevo.VBOXTestSuite.PluginBase.Properties.Resources.Rear + " - " + this.Session.RearNumberOfWheels.ToString() + "\r\n"; }
        }

        /// <summary>
        /// These vehicle and fleet properties turn a null session field into an empty string.
        /// </summary>
        public string VehicleID
        {
            get { return Session.VehicleID ?? string.Empty; }
        }

        public string VehicleSpecification
        {
            get { return Session.VehicleSpecification ?? string.Empty; }
        }

        public string VehicleType
        {
            get { return Session.VehicleType ?? string.Empty; }
        }

        public string Fleet
        {
            get { return Session.Fleet ?? string.Empty; }
        }
        public string MovingAverage
        {
            // Converts the averaging window from seconds to hours with two decimals, so 1800 s
            // becomes "0.50h".
            get { return (Settings.AverageOverInSeconds / (1.0 * 3600)).ToString("0.00") + "h"; }
        }

        public bool HasMichelinCorrection
        {
            get { return this.Settings.MichelinCorrection; }
        }

        public bool ShowCycleInReport
        {
            get { return this.Settings.ShowCycleInReport; }
        }

        /// <summary>
        /// Both shift time properties read .Value, so they need the corresponding start time
        /// setting to be present.
        /// </summary>
        public string DayShiftTime => Settings.DayShiftStartTime.Value.ToString("hh:mm tt");

        public string NightShiftTime => Settings.NightShiftStartTime.Value.ToString("hh:mm tt");

        public string TimeZone => Session.TimeZone;

        /// <summary>
        /// A missing ambient temperature becomes the default value before formatting, followed by
        /// the current temperature unit label in brackets.
        /// </summary>
        public string DayShiftTemperature => $"{((TemperatureDegreeC)this.Session.DayShiftAmbTemp.GetValueOrDefault())} ({FormatOptions.Instance.Temperature.Units.LocalisedString(false)})";

        public string NightShiftTemperature => $"{((TemperatureDegreeC)this.Session.NightShiftAmbTemp.GetValueOrDefault())} ({FormatOptions.Instance.Temperature.Units.LocalisedString(false)})";

        /// <summary>
        /// Uses the test result's own string form of the temperature with the same unit label
        /// suffix as the shift temperatures.
        /// </summary>
        public string RunTemperature => $"{this.TestResult.Temperature} ({FormatOptions.Instance.Temperature.Units.LocalisedString(false)})";

        public string MinimumLoadTime
        {
            // Times are printed as raw seconds with " s", or as empty when the setting is unset.
            get { return this.Settings.MinimumLoadTime.HasValue ? this.Settings.MinimumLoadTime.Value.ToString() + " s" : string.Empty; }
        }

        public string MinimumDumpTime
        {
            get { return this.Settings.MinimumDumpTime.HasValue ? this.Settings.MinimumDumpTime.Value.ToString() + " s" : string.Empty; }
        }

        public string MinimumLoadSpeed
        {
            // Wraps the stored value in SpeedKilometresPerHour so that type's string form is used,
            // or returns empty when the setting is unset.
            get { return this.Settings.MinimumLoadSpeed.HasValue ? ((SpeedKilometresPerHour)this.Settings.MinimumLoadSpeed.Value).ToString() : string.Empty; }
        }

        public string MinimumDumpSpeed
        {
            get { return this.Settings.MinimumDumpSpeed.HasValue ? ((SpeedKilometresPerHour)this.Settings.MinimumDumpSpeed.Value).ToString() : string.Empty; }
        }

        public double TxPhFront
        {
            // A missing front value reads as 0, which also feeds TxPhCategory.
            get { return this.TestResult.txPhFront == null ? 0 : (double)this.TestResult.txPhFront.Value; }
        }

        /// <summary>
        /// True when any selected tyre's caption matches the custom label of an available tyre
        /// whose brand is exactly "Michelin", using case-sensitive comparison.
        /// </summary>
        public bool HasMachilin => this.Session.TyreSelection.Any(c => this.Session.TyresAvailable.Any(d => d.CustomLabel == c.Caption && d.Brand == "Michelin"));

        /// <summary>
        /// Returns 0 unless a Michelin tyre is selected and the result carries a Michelin front
        /// value.
        /// </summary>
        public double TxPhMachilinFront => this.HasMachilin ? (this.TestResult.txtPhMichelinFront == null ? 0 : (double) this.TestResult.txtPhMichelinFront.Value) : 0;

        public double TxPhRear
        {
            get { return this.TestResult.txPhRear == null ? 0 : (double)this.TestResult.txPhRear.Value; }
        }

        public double CycleAverageSpeedKmh
        {
            // Despite the Kmh names, these speed values and the distance are returned already
            // converted to the user's unit; a missing value gives 0 without conversion.
            get { return TestResult.AverageCycleSpeedKmh == null ? 0 : CommonFunctions.Instance.ConvertToUserUnit((double)TestResult.AverageCycleSpeedKmh.Value, ParameterUnitType.Speed, true); }
        }

        public double CycleMaxSpeedKmh
        {
            get { return this.TestResult.maxSpeedKmh == null ? 0 : CommonFunctions.Instance.ConvertToUserUnit((double)this.TestResult.maxSpeedKmh.Value, ParameterUnitType.Speed, true); }
        }

        public double CycleDistance
        {
            get { return this.TestResult.Distance == null ? 0 : CommonFunctions.Instance.ConvertToUserUnit((double)this.TestResult.Distance.Value, ParameterUnitType.Distance, true); }
        }

        public double CycleTime
        {
            // Cycle time is passed through unconverted, with 0 when missing.
            get { return this.TestResult.Time == null ? 0 : (double)this.TestResult.Time.Value; }
        }

        public string Circuit
        {
            // The circuit name is the result's Info text.
            get { return this.TestResult.Info; }
        }

        public string TxPhCategory
        {
            get
            {
                // Truncates the front value to a band of 100. For example, 347.8 becomes 300 and
                // gives "300-400"; a missing value (0) gives "0-100".
                int minTxPh = ((int)(this.TxPhFront / 100)) * 100;
                int maxTxPh = minTxPh + 100;
                return minTxPh.ToString() + "-" + maxTxPh.ToString();
            }
        }

        public string TxPhString
        {
            // These title and column captions insert the TxPH letter into the matching resource
            // format.
            get { return string.Format(Melmevo.VBOXTestSuite.TxPHTest.Properties.Resources.Title, TxPHTestViewModel.TxPhLetter); }
        }

        public string AvgCycleTxtPhFrontColumnCaption
        {
            get { return string.Format(Melmevo.VBOXTestSuite.TxPHTest.Properties.Resources.AvgCycleTxPh, TxPHTestViewModel.TxPhLetter); }
        }

        public string AvgCycleMichelinTxPhFrontColumnCaption
        {
            get { return string.Format(Melmevo.VBOXTestSuite.TxPHTest.Properties.Resources.AvgCycleTxPhMichelin, TxPHTestViewModel.TxPhLetter); }
        }

        public string MaxCycleTxtPhFrontColumnCaption
        {
            get { return string.Format(Melmevo.VBOXTestSuite.TxPHTest.Properties.Resources.MaxCycleTxtPh, TxPHTestViewModel.TxPhLetter); }
        }

        public string IncludeTableOfCycles
        {
            // Returns the literal words "Yes" or "No" rather than resource text.
            get { return this.Settings.IncludeTableOfCycles ? "Yes" : "No"; }
        }
    }
}
