/*
 * Runs an R117 test plugin, keeping per-plugin heading state across runs and turning selected run
 * results into report rows. Every GNSS record is remembered and tagged with a HeadingChange flag
 * that compares the current run's start heading with the previous run's. TestRunInitiated takes
 * the start heading from the last remembered GNSS record, and completion or reset moves it into
 * HeadingAtEndOfTest for the next comparison. GetReportDataSet regresses microphone levels against
 * log speed, applies a temperature correction chosen by the spread of surface temperatures, and
 * writes the same figures onto every report row.
 */
using Melmevo.Core;
using Melmevo.DataSource;
using Melmevo.SessionManager;
using Melmevo.TestConditions;
using Melmevo.VBOXTestSuite.PluginBase;
using Melmevo.VBOXTestSuite.PluginBase.MultipleRunsTest;
using Melmevo.VBOXTestSuite.R117Test.Serialization;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;

namespace Melmevo.VBOXTestSuite.R117Test
{
    public class R117TestService : TestServiceBase<R117TestViewModel, R117TestResult, R117LineResult>
    {
        #region OnEvent Functions
        ///<Summary>This function resets the headings when the configuration has been changed.</Summary>
        protected override void OnConfigurationChanged(R117TestViewModel plugin)
        {
            base.OnConfigurationChanged(plugin);
            plugin.HeadingAtStartOfTest = null;
            plugin.HeadingAtEndOfTest = null;
            // The remembered GNSS record is dropped here too, unlike on scan initiation, so the
            // next run start needs a fresh GNSS record.
            plugin.PreviousGNSSRecord = null;
        }

        ///<Summary>This function re-populates the available channels list when a session was scanned.</Summary>
        protected override void OnSessionScanFinished(R117TestViewModel plugin, SessionBase session)
        {
            base.OnSessionScanFinished(plugin, session);
            // Channels are refreshed only when the settings object is an R117Settings; any other
            // type is ignored.
            switch (plugin.MySetting)
            {
                case R117Settings R117Settings:
                    R117Settings.RefreshAvailableChannels();
                    break;
            }
        }

        ///<Summary>This function resets the headings.</Summary>
        protected override void OnSessionScanInitiated(R117TestViewModel plugin, PluginLevelSessionInfo sessionInfo)
        {
            base.OnSessionScanInitiated(plugin, sessionInfo);
            plugin.HeadingAtStartOfTest = null;
            plugin.HeadingAtEndOfTest = null;
        }

        ///<Summary>This function re-populates the available channels list when a session is removed.</Summary>
        protected override void OnSessionRemoved(R117TestViewModel plugin, SessionBase session, bool removedForRescanning, bool resetMode = false)
        {
            base.OnSessionRemoved(plugin, session, removedForRescanning, resetMode);
            switch (plugin.MySetting)
            {
                case R117Settings R117Settings:
                    R117Settings.RefreshAvailableChannels();
                    break;
            }
        }

        /// <summary>
        /// Called for each incoming record; only GNSS records are tagged and remembered, and other
        /// records pass through unchanged.
        /// </summary>
        protected override void OnRecordReceivedPreProcess(R117TestViewModel plugin, SessionBase session, ChannelsRecord record)
        {
            base.OnRecordReceivedPreProcess(plugin, session, record);

            if (record is GNSSGroupChannelsRecord g)
            {
                // HeadingAtEndOfTest holds the previous run's start heading, so this compares
                // consecutive run starts; a missing heading forces 180, which always gives flag 0.
                var headingDifference = plugin.HeadingAtEndOfTest == null || plugin.HeadingAtStartOfTest == null ? 180 : AngleDegrees.DifferenceBetween((double)plugin.HeadingAtEndOfTest, (double)plugin.HeadingAtStartOfTest, true);
                // The flag is 1 only when the headings differ by under 30 degrees, e.g. a
                // difference of 20 gives 1 and 45 gives 0.
                plugin.ResetTestFlag = headingDifference < 30 ? 1 : 0;
                record.AddOrModifyChannelValue(session, new MelmevoChannel("HeadingChange", plugin.ResetTestFlag), plugin);
                // Kept so TestRunInitiated can read the heading of the latest GNSS record at the
                // moment a run starts.
                plugin.PreviousGNSSRecord = g;
            }
        }

        protected override void TestRunInitiated(R117TestViewModel plugin, string testSetupID, R117TestResult testRun, LineResult? startLine)
        {
            base.TestRunInitiated(plugin, testSetupID, testRun, startLine);

            plugin.HeadingAtStartOfTest = (double?)plugin.PreviousGNSSRecord.GetGpsHeading();
            // The stored heading is also turned into a compass point that labels the run's
            // direction.
            testRun.RunDirection = plugin.HeadingAtStartOfTest.ToCompassPoint();
        }

        protected override void TestRunCompleted(R117TestViewModel plugin, string testSetupId, R117TestResult testRun)
        {
            base.TestRunCompleted(plugin, testSetupId, testRun);
            // Shifting start into end makes the next run compare against this one; with start
            // cleared, the flag stays 0 until the next run starts.
            plugin.HeadingAtEndOfTest = plugin.HeadingAtStartOfTest;
            plugin.HeadingAtStartOfTest = null;
        }

        protected override void TestRunWasReset(R117TestViewModel plugin, R117TestResult testRun)
        {
            base.TestRunWasReset(plugin, testRun);
            plugin.HeadingAtEndOfTest = plugin.HeadingAtStartOfTest;
            plugin.HeadingAtStartOfTest = null;
        }

        #endregion OnEvent Functions

        #region Report
        protected override ReportHeaderBase FetchReportHeader(R117TestViewModel plugin)
        {
            // Creates the header data.
            return new R117ReportHeader(GetSessionDataList<R117SessionData>(plugin), () => Properties.Resources.Report_Title, plugin.MySetting as R117Settings);
        }

        protected override IEnumerable<ReportDataBase> GetReportDataSet(R117TestViewModel plugin, System.Type ReportDatabaseType, ReportHeaderBase header)
        {
            // Any missing prerequisite (wrong row type, no grid area or results, or the wrong
            // settings or session data type) yields null and no report rows.
            if (ReportDatabaseType != typeof(R117ReportData) || plugin.SelectedGridArea == null || !plugin.SelectedGridArea.Results.Any() || !(plugin.MySetting is R117Settings R117Settings) || !(plugin.SelectedGridArea.SessionData is R117SessionData SessionData))
            {
                return null;
            }

            var results = plugin.SelectedGridArea?.Results.Where(x => !x.IsAggregateRow && x.IsSelected).ToList();
            if (!results.Any())
            {
                return null;
            }
            // Enum.Parse throws if the session's tyre class text matches no TyreClass name; the
            // class then selects the reference speed and correction coefficient.
            TyreClass tyreClass = (TyreClass)Enum.Parse(typeof(TyreClass), SessionData.TyreClass);
            var referenceSpeed = R117TestViewModel.ReferenceTestSpeed(tyreClass);
            var referenceTemperature = R117Settings.ReferenceAirTemperature;

            // Filter for Microphone1/2 channels
            var items = results.Where(x => x.Microphone1MaximumSoundPressureLevel.HasValue && x.Microphone1MaximumSoundPressureLevel.Value > 0).Select(x => (x.Run, 1, Math.Round(x.SpeedAtMicrophone.GetValueOrDefault(), 1), Math.Round(x.Microphone1MaximumSoundPressureLevel ?? 0, 1), x.TestSurfaceTemperature)).ToList();
            // Each tuple holds run, microphone number, speed, level and surface temperature, so a
            // run adds up to two points, one per microphone with a positive level.
            items.AddRange(results.Where(x => x.Microphone2MaximumSoundPressureLevel.HasValue && x.Microphone2MaximumSoundPressureLevel.Value > 0).Select(x => (x.Run, 2, Math.Round(x.SpeedAtMicrophone.GetValueOrDefault(), 1), Math.Round(x.Microphone2MaximumSoundPressureLevel ?? 0, 1), x.TestSurfaceTemperature)));
            if (!items.Any())
            {
                return null;
            }

            // lbar is rounded to 0.1 before it enters the slope and intercept.
            var lbar = Math.Round(items.Average(x => x.Item4), 1);
            // vbar is the mean of log10(v / referenceSpeed); a point exactly at reference speed
            // contributes 0.
            var vbar = items.Average(x => Math.Log10(x.Item3 / referenceSpeed));

            // Slope of level against speed, as sum((v - vbar)(L - lbar)) / sum((v - vbar)^2). The
            // speeds here are log10(v / referenceSpeed), matching vbar.
            var a = items.Sum(x => (Math.Log10(x.Item3 / referenceSpeed) - vbar) * (x.Item4 - lbar)) / items.Sum(x => Math.Pow(Math.Log10(x.Item3 / referenceSpeed) - vbar, 2));

            // lr is the fitted level at reference speed, where the log term is 0; e.g. lbar 72.0,
            // a 30, vbar 0.02 gives 71.4. If every point has the same speed, both sums are 0 and a
            // becomes NaN.
            var lr = lbar - a * vbar;

            // One report row is built per selected result, passing header, result and null to the
            // row type's constructor.
            plugin.ReportDataSet = new List<R117ReportData>(results.Select(x => (R117ReportData)Activator.CreateInstance(ReportDatabaseType, new object[] { header, x, null })));

            // A missing temperature counts as 0 in this spread, so one such run beside a 20 degree
            // run gives a spread of 20.
            var minTemp = plugin.ReportDataSet.Min(x => x.TestSurfaceTemperature.GetValueOrDefault());
            var maxTemp = plugin.ReportDataSet.Max(x => x.TestSurfaceTemperature.GetValueOrDefault());

            var correctionCoefficient = 0d;
            var temperatureCorrectedValue = 0d;

            // A spread above 5 degrees corrects each point before refitting; otherwise one
            // correction from the average delta is added to lr.
            if (maxTemp - minTemp > 5)
            {
                for (var index = 0; index < items.Count; index++)
                {
                    var x = items[index];
                    // A missing surface temperature gives a delta of zero.
                    var deltaTemperature = referenceTemperature - (x.Item5 ?? referenceTemperature);
                    // With reference 20 and surface 25, the delta is -5 and the level changes by
                    // the coefficient for -5 times -5.
                    x.Item4 = x.Item4 + tyreClass.TemperatureCorrectionCoefficient(deltaTemperature) * deltaTemperature;
                    // List items are value tuples, so the modified copy must be written back for
                    // the refit to see it.
                    items[index] = x;
                }
                // In this branch the result is the regression of the corrected levels at the
                // reference speed, and CorrectionCoefficient stays 0.
                var correctedLbar = items.Average(x => x.Item4);
                // The original vbar is reused because the speeds are unchanged by the correction.
                var correctedA = items.Sum(x => (Math.Log10(x.Item3 / referenceSpeed) - vbar) * (x.Item4 - correctedLbar)) / items.Sum(x => Math.Pow(Math.Log10(x.Item3 / referenceSpeed) - vbar, 2));
                temperatureCorrectedValue = correctedLbar - correctedA * vbar;
            }
            else
            {
                // This is the average temperature delta, not a temperature; e.g. reference 20 with
                // surfaces 22 and 24 gives -3.
                var averageTemp = referenceTemperature - items.Average(x => x.Item5 ?? referenceTemperature);
                correctionCoefficient = tyreClass.TemperatureCorrectionCoefficient(averageTemp);
                temperatureCorrectedValue = correctionCoefficient * averageTemp + lr;
            }

            // One is subtracted and the result rounded down, e.g. 71.64 becomes 70.
            var finalValue = Math.Floor(temperatureCorrectedValue - 1);

            //Set the report data's remaining properties
            plugin.ReportDataSet.ForEach(x =>
            {
                x.Lbar = lbar;
                x.Vbar = Math.Round(vbar, 6);
                x.a = Math.Round(a, 6);
                x.Lr = Math.Round(lr, 1);
                // Find returns a default tuple when a run has no point for that microphone, so the
                // column shows 0; in the spread branch these are the corrected levels.
                x.Microphone1Corrected = Math.Round(items.Find(i => i.Item1.ToString() == x.Run && i.Item2 == 1).Item4, 1);
                x.Microphone2Corrected = Math.Round(items.Find(i => i.Item1.ToString() == x.Run && i.Item2 == 2).Item4, 1);
                x.CorrectedValue = Math.Round(temperatureCorrectedValue, 1);
                x.CorrectionCoefficient = correctionCoefficient;
                x.FinalValue = finalValue;
            });

            SendToExternalReport(plugin.ReportDataSet, false);

            return plugin.ReportDataSet;
        }

        /// <summary>
        /// Returns at once unless performAction is set; empty file names default to fixed files in
        /// the user's personal folder, and append controls whether existing data sources are reset.
        /// </summary>
        private void SendToExternalReport(IEnumerable<ReportDataBase> reportData, bool performAction, string sourceFilename = "", string destinationFilename = "", bool append = false)
        {
            if (!performAction)
            {
                return;
            }
            if (string.IsNullOrEmpty(sourceFilename))
            {
                sourceFilename = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "R117-master.rdl");
            }
            if (string.IsNullOrEmpty(destinationFilename))
            {
                destinationFilename = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "R117-Report.rdl");
            }

            // The copy and write run on a thread-pool thread, so this method returns before the
            // file is written.
            ThreadPool.QueueUserWorkItem(x =>
            {
                if (!File.Exists(destinationFilename))
                {
                    // The master template is copied only when the destination does not exist, so
                    // an existing report file is written into as it stands.
                    File.Copy(sourceFilename, destinationFilename);
                }

                ReportDataSerializer.Instance.ResetDataSources = !append;
                ReportDataSerializer.Instance.WriteToRdl(reportData, destinationFilename);
            });
        }

        #endregion Report
    }
}
