/*
 * Represents one lap as a row in the results grid. Time is filled in from the test time once a
 * result arrives, and Delta reads as zero until it is set. When the user toggles ReferenceLap
 * through its setter, LapTimingPluginService is notified; SetReferenceLapProperty changes the same
 * flag without that call. When the chart's x axis is Position, AdditionalChartDrawings aligns each
 * other selected lap in the same run to the reference lap and plots either elapsed-time
 * differences or the y channel's values. The fastest lap's grid cells and the reference lap's
 * region share a translucent green.
 */
namespace Melmevo.VBOXTestSuite.LapTimingPlugin
{
    using Melmevo.DataSource;

    #region using...

    #region Using referenced namespaces

    using Melmevo.Core;
    using Melmevo.VBOXTestSuite.PluginBase;
    using Melmevo.VBOXTestSuite.PluginBase.Charts;
    using Melmevo.VBOXTestSuite.PluginBase.Graph;
    using Melmevo.VBOXTestSuite.PluginBase.Map;
    using Melmevo.VBOXTestSuite.PluginBase.MultipleRunsTest;

    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Windows;
    using System.Windows.Media;
    using Melmevo.Charts;
    using Melmevo.SessionManager;
    using Melmevo.FileRoutines;
    using Melmevo.TestConditions;
    using Melmevo.Utilities;
    using Melmevo.WPF.Controls;
    using Melmevo.VBOXTestSuite.PluginBase.DashBoard;
    using Melmevo.VBOXTestSuite.PluginBase.MapControl;
    using Melmevo.VBOXTestSuite.PluginBase.Settings;

    using Melmevo.VBOXTestSuite.LapTimingPlugin.Properties;

    #endregion using referenced namespaces

    #endregion using...

    public class LapTimingRunResult : TestRunResultBase
    {
        private bool resultReferenceLap;
        private NegatingTimeSeconds resultDelta;
        /// <summary>
        /// Graph and map are synchronised only for the reference lap, which is why the ReferenceLap
        /// setter also raises this property.
        /// </summary>
        protected override bool IsGraphAndMapSynchronised => this.ReferenceLap;

        /// <summary>
        /// Alpha 192 of 255 gives a partly transparent green, used both for the reference region
        /// and for the fastest lap's cells.
        /// </summary>
        private Color ReferenceColour => Color.FromArgb(192, 0, 127, 0);

        [ResultColumn(1, null)]
        [LocalizableDescription(@"Time", typeof(PluginBase.Properties.Resources))]
        public NegatingTimeSeconds Time { get; set; }

        [ResultColumn(2, null)]
        [LocalizableDescription(@"Column_Delta", typeof(Properties.Resources))]
        public NegatingTimeSeconds Delta
        {
            // Creates a zero delta on first read and stores it, so the getter never returns null.
            get => this.resultDelta ?? (this.resultDelta = new NegatingTimeSeconds(0.0));
            set
            {
                // Values that Maths.Compare reports as equal are ignored, so no change event is
                // raised for them.
                if (Maths.Compare(value, this.resultDelta) == ValueIs.Equal)
                    return;
                this.resultDelta = value;
                this.OnPropertyChanged(nameof(this.Delta));
            }
        }

        [ResultColumn(3, null)]
        [LocalizableDescription(@"Column_ReferenceLap", typeof(Properties.Resources))]
        public bool ReferenceLap
        {
            get => this.resultReferenceLap;
            set
            {
                if (value == this.resultReferenceLap)
                {
                    return;
                }

                this.resultReferenceLap = value;

                // The service is told about the toggle only when the grandparent is the lap timing
                // view model; the flag changes either way.
                if (this.parent.Parent is LapTimingPluginViewModel p)
                {
                    (p.GetService() as LapTimingPluginService).UserToggledDatum(p, this);
                }

                this.OnPropertyChanged(nameof(this.ReferenceLap));
                this.OnPropertyChanged(nameof(this.IsGraphAndMapSynchronised));
            }
        }

        [ResultColumn(90, null)]
        [LocalizableDescription(@"Column_FirstSample", typeof(Properties.Resources))]
        public double FirstSample { get; set; }

        [ResultColumn(91, null)]
        [LocalizableDescription(@"Column_LastSample", typeof(Properties.Resources))]
        public double LastSample { get; set; }

        [ResultColumn(92, null, false)]
        public NegatingTimeSeconds OriginalDelta { get; set; }

        /// <summary>
        /// The base handler runs first, so TestTime is populated before it is copied into Time.
        /// </summary>
        protected override void OnResultRecieved(ITestSetup setup, ITestResult testResult)
        {
            base.OnResultRecieved(setup, testResult);
            this.Time = new NegatingTimeSeconds((double)this.TestTime.Value);
        }

        protected override IEnumerable<TestRunAdditionalChartDrawing> AdditionalChartDrawings(MelmevoChannel xAxis, MelmevoChannel yAxis, out bool suppressChannelDrawing)
        {
            suppressChannelDrawing = false;
            // Returns null for aggregate rows and for any x axis other than Position. A null
            // return means there are no extra drawings.
            if (this.IsAggregateRow || !string.Equals(xAxis.Name, LapTimingPluginViewModel.PositionChannelName, StringComparison.InvariantCultureIgnoreCase))
            {
                return null;
            }

            // The first row flagged as the reference lap is used. Without one, nothing extra is
            // drawn.
            var referenceLap = this.parent.ResultItems.OfType<LapTimingRunResult>().FirstOrDefault(r => r.ReferenceLap);
            if (referenceLap == null)
            {
                return null;
            }

            var comparisons = this.parent.ResultItems.OfType<LapTimingRunResult>().Where(r => r.IsSelected).ToList();
            // At least two laps must be selected before anything is compared.
            if (comparisons.Count < 2)
            {
                return null;
            }

            bool drawDelta = string.Equals(yAxis.Name, LapTimingPluginViewModel.DeltaChannelName, StringComparison.InvariantCultureIgnoreCase);


            // This row's own trace is hidden when plotting delta, or when this row belongs to a
            // different run from the reference lap. For example, a Speed plot still shows the
            // reference lap's own trace only on rows in the reference lap's run.
            suppressChannelDrawing = drawDelta || this.Run != referenceLap.Run;


            var drawings = new List<TestRunAdditionalChartDrawing>();

            // A delta plot aligns elapsed time, and any other plot aligns the y channel itself.
            var timeChannel = drawDelta
                ? new MelmevoChannel(ChannelNames.ElapsedTime, 0)
                : yAxis;

            // Latitude, longitude and height are fetched along with the aligned channel, and only
            // GNSS group records are kept for the alignment.
            var referenceChannels = new List<MelmevoChannel>
            {
                new MelmevoChannel(string.Empty, 0, VBoxChannel.Latitude),
                new MelmevoChannel(string.Empty, 0, VBoxChannel.Longitude),
                new MelmevoChannel(string.Empty, 0, VBoxChannel.Height),
                timeChannel
            };
            var referenceRecords = referenceLap.GetRecordsInTestRange(referenceChannels).Where(c => c is GNSSGroupChannelsRecord).Cast<GNSSGroupChannelsRecord>().ToList();

            var converter = new SpeedUnitConverter();
            // Compares only laps that are not the reference and that share this row's run, so each
            // run's row draws its own laps.
            foreach (var compareLap in comparisons.Where(r => !r.ReferenceLap && r.Run == this.Run))
            {
                // A missing start elapsed time counts as 0.
                var compareStart = compareLap.result.StartOfTest.GetChannelValue(this.Session, this.Plugin, ChannelNames.ElapsedTime) ?? 0;
                var referenceStart = referenceLap.result.StartOfTest.GetChannelValue(referenceLap.Session, this.Plugin, ChannelNames.ElapsedTime) ?? 0;

                var compareRecords = compareLap.GetRecordsInTestRange(referenceChannels).Where(c => c is GNSSGroupChannelsRecord).Cast<GNSSGroupChannelsRecord>().ToList();

                // Yields one value of the aligned channel per matched point. The point index i
                // becomes the x coordinate of each plotted point.
                var matches = LapTimingPluginExtensions.AlignLapChannelWithReference(compareRecords, referenceRecords, timeChannel, (LapTimingPluginViewModel)this.Plugin, referenceLap.Session);
                List<GraphDataPoint> points;

                if (drawDelta)
                {
                    points = this.ProcessMatches(matches, compareStart, referenceRecords, referenceStart);
                }
                else
                {
                    if (timeChannel.StandardChannel == VBoxChannel.Speed)
                    {
                        // Speed values pass through SpeedUnitConverter, and missing values or
                        // conversions become 0.
                        points = matches.Select((m, i) => new GraphDataPoint(i, (double)(converter.Convert(m ?? 0, null, null, null) ?? 0.0))).ToList();
                    }
                    else
                    {
                        points = matches.Select((m, i) => new GraphDataPoint(i, m ?? 0)).ToList();
                    }

                }



                // The colour is read on the brush's dispatcher thread. If the brush has no
                // dispatcher, the colour is null.
                drawings.Add(new TestRunAdditionalChartDrawing(
                    points,
                    compareLap.LineColor.Dispatcher?.Invoke(() => compareLap.LineColor.ToColor()),
                    LineMode.Points));
            }

            if (drawDelta)
            {
                var referenceColour = referenceLap.LineColor.Dispatcher?.Invoke(() => referenceLap.LineColor.ToColor()) ?? Colors.Red;
                // A flat zero line in the reference colour goes first, unless a comparison trace
                // already uses that colour. Red is used when the reference brush has no
                // dispatcher.
                if (drawings.All(a => a.Color != referenceColour))
                {
                    drawings.Insert(0, new TestRunAdditionalChartDrawing(referenceRecords.Select((g, i) => new GraphDataPoint(i, 0.0)).ToList(), referenceColour, LineMode.Points));
                }
            }

            return drawings;
        }

        protected override Color? FixedRegionColor => this.ReferenceLap ? this.ReferenceColour : base.FixedRegionColor;

        protected override Brush GetBackroundColourOfColumn(GridColumnInfo column)
        {
            var baseColour = base.GetBackroundColourOfColumn(column);
            // Only a non-aggregate row with a Time, in a lap timing session, that is the current
            // FastestLap gets the highlight; every other row keeps the base colour.
            if (this.IsAggregateRow || this.Time == null || !(this.parent.Session.SessionData.PluginVM is LapTimingPluginViewModel p) || this != p.FastestLap)
            {
                return baseColour;
            }

            return new SolidColorBrush(this.ReferenceColour);
        }

        internal void RefreshProperties()
        {
            this.RefreshAllProperties();
        }

        /// <summary>
        /// Writes the backing field directly, so UserToggledDatum is not called, unlike the public
        /// setter. Becoming the reference lap also resets Delta to 0.
        /// </summary>
        internal void SetReferenceLapProperty(bool value)
        {
            if (value)
            {
                this.Delta = 0.0;
            }

            this.resultReferenceLap = value;
            this.OnPropertyChanged(nameof(this.ReferenceLap));
            this.OnPropertyChanged(nameof(this.IsGraphAndMapSynchronised));

            this.OnSelelectionChange();

        }

        /// <summary>
        /// This method processes the matches in the given channel that have been found between two runs.
        /// The ouput is a list of <see cref="GraphDataPoint"/> that are the differences between the elapsed times of the matched points
        /// </summary>
        /// <param name="matches">List of values of the compare run aligned to the reference run</param>
        /// <param name="compareStart">the elapsedtime of the start of the compare run</param>
        /// <param name="referenceRecords">all the records for the reference run</param>
        /// <param name="referenceStart">the elapsed time of the start of the reference run</param>
        /// <returns>List of <see cref="GraphDataPoint"/> that are the differences between the elapsed times of the matched points</returns>
        private List<GraphDataPoint> ProcessMatches(List<double?> matches, double compareStart, List<GNSSGroupChannelsRecord> referenceRecords, double referenceStart)
        {
            // Both series are rounded to milliseconds relative to each lap's start. A null match
            // counts as 0 before compareStart is subtracted.
            var referenceTimes = referenceRecords.Select(s => Math.Round((s.GetChannelValue(ChannelNames.ElapsedTime) ?? 0) - referenceStart, 3)).ToList();
            var compareTimes = matches.Select(m => Math.Round((m ?? 0) - compareStart, 3)).ToList();

            var processedMatches = new List<double?>();

            // The loop runs over the matches, indexing referenceTimes in step, so there must be at
            // least as many reference records as matches. Example: reference 105.200 with start
            // 100.000 gives 5.2, and compare 52.900 with start 47.000 gives 5.9, so the point is
            // 0.7.
            for (var i = 0; i < compareTimes.Count; i++)
            {
                processedMatches.Add(Math.Round(compareTimes[i] - referenceTimes[i], 3));
            }

            // Each value added above is a real number, so the fallback to 0 never applies.
            return processedMatches.Select((m, i) => new GraphDataPoint(i, m ?? 0)).ToList();
        }
    }
}
