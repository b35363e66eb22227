/*
 * Provides the lap timing plugin's view model on top of the shared multiple-runs test base. It
 * declares the Position and Delta channels that the plugin computes and a default dashboard of
 * gauges. It holds the selected circuit, and any change to it is pushed to LapTimingPluginService
 * as a map overlay. The test counts as ready only once CircuitDetermined is set. The remaining
 * internal properties carry working state, such as the reference lap, recorded buffers and lap
 * start markers, which the plugin's other classes read and write.
 */
namespace Melmevo.VBOXTestSuite.LapTimingPlugin
{
    using Melmevo.DataSource;

    #region using...

    #region Using referenced namespaces

    using Melmevo.Core;
    using Melmevo.FileRoutines;
    using Melmevo.TrackDatabaseControls;
    using Melmevo.Utilities;
    using Melmevo.VBOXTestSuite.PluginBase;
    using Melmevo.VBOXTestSuite.PluginBase.Charts;
    using Melmevo.VBOXTestSuite.PluginBase.DashBoard;
    using Melmevo.VBOXTestSuite.PluginBase.MapControl;
    using Melmevo.VBOXTestSuite.PluginBase.MultipleRunsTest;
    using Melmevo.VBOXTestSuite.PluginBase.Settings;
    using Melmevo.WPF.Controls;
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.IO;
    using System.Linq;
    using System.Runtime.Serialization;
    #endregion using referenced namespaces

    #endregion using...

    [DataContract]
    [PluginViewModel(ProductIdentifier = "BBC")]
    public class LapTimingPluginViewModel : MultipleRunsTestViewModel<LapTimingRunResult,LapTimingLineResult>
    {
        /// <summary>
        /// These channel names are public because LapTimingRunResult compares chart axis names
        /// against them, ignoring case.
        /// </summary>
        public const string DeltaChannelName = "Delta";
        public const string PositionChannelName = "Position";
        private const string ThrottleChannelName = "Throttle position";
        private const string BrakeChannelName = "Brake position";
        private const string GearChannelName = "Gear";
        /// <summary>
        /// These column names match the resource keys passed to LocalizableDescription on the
        /// LapTimingRunResult columns.
        /// </summary>
        public const string DeltaColumnName = "Column_Delta";
        public const string FirstSampleColumnName = "Column_FirstSample";
        public const string LastSampleColumnName = "Column_LastSample";
        public const string ReferenceLapColumnName = "Column_ReferenceLap";

        #region Fields

        public const int SampleBufferSize = 20;
        /// <summary>
        /// Stays null until a circuit is assigned through the Circuit property.
        /// </summary>
        private Circuit circuit = null;
        private List<Circuit> newCircuits = null;
        private bool userSelectedDatum;

        #endregion

        #region Constructor

        public LapTimingPluginViewModel()
        {
        }

        #endregion Constructor

        #region Properties

        #region Construction

        public override string Title => Properties.Resources.PluginTitle;
        public override string Description => Properties.Resources.PluginDescription;
        public override Category PluginCategory => Category.General;
        public override bool Beta => true;

        /// <summary>
        /// All test runs are checked in both offline and online modes.
        /// </summary>
        protected override OfflineTestRunsCheckingMode OfflineTestRunsCheckingMode => OfflineTestRunsCheckingMode.All;
        protected override OnlineTestRunsCheckingMode OnlineTestRunsCheckingMode => OnlineTestRunsCheckingMode.All;
        /// <summary>
        /// No settings dialog opens when the plugin is added, and ShowSettingsCommand hides the
        /// command, so readiness depends only on CircuitDetermined.
        /// </summary>
        protected override bool CanShowSettingsDialogOnPluginAdd => false;
        protected override bool ShowOnlyTestRunsInMap => true;

        #endregion Construction

        #region Settings

        /// <summary>
        /// Until CircuitDetermined is set to true, the base class treats the test settings as not
        /// ready.
        /// </summary>
        protected override bool TestSettingsReady => CircuitDetermined;

        public override bool ShowSettingsCommand => false;

        #endregion Settings

        #region Signals

        protected override IEnumerable<PluginDefinedChannel> ChannelsComputedByPlugin
        {
            get
            {
                // The Position and Delta definitions differ only in their final flag.
                yield return new PluginDefinedChannel(new MelmevoChannel(PositionChannelName, 0.0), null, false, false, false, 0.0, true);
                yield return new PluginDefinedChannel(new MelmevoChannel(DeltaChannelName, 0.0), null, false, false, false, 0.0, false);
            }
        }

        public override IEnumerable<DefaultGaugeLayout> DefaultGaugeLayouts
        {
            get
            {
                // Speed is picked by its standard VBox channel with an empty name, while the other
                // gauges are matched by name. Text gauges are placed by a single point and the
                // level bar and map gauges by a rectangle, with every coordinate between 0 and 1.
                yield return new DefaultGaugeLayout(new MelmevoChannel(string.Empty, 0, VBoxChannel.Speed), new System.Windows.Point(0.48, 0.04), DashboardDataMode.Text);
                yield return new DefaultGaugeLayout(new MelmevoChannel(GearChannelName, 0.0), new System.Windows.Point(0.74, 0.04), DashboardDataMode.Text);
                yield return new DefaultGaugeLayout(new MelmevoChannel(DeltaChannelName, 0.0), new System.Windows.Rect(new System.Windows.Point(0.02, 0.04), new System.Windows.Size(0.4, 0.8)), DashboardDataMode.LevelBar);
                yield return new DefaultGaugeLayout(new MelmevoChannel(ThrottleChannelName, 0.0), new System.Windows.Rect(new System.Windows.Point(0.61, 0.3), new System.Windows.Size(0.2, 0.2)), DashboardDataMode.Map);
                yield return new DefaultGaugeLayout(new MelmevoChannel(BrakeChannelName, 0.0), new System.Windows.Rect(new System.Windows.Point(0.8, 0.3), new System.Windows.Size(0.2, 0.2)), DashboardDataMode.Map);
            }
        }

        #endregion Signals

        /// <summary>
        /// Gathers the results from every result grid area, sorts them by Time in ascending order
        /// and takes the first, giving null when there are no results. The sort runs again on every
        /// read.
        /// </summary>
        internal LapTimingRunResult FastestLap => LapTimingPluginExtensions.AllResults(this.ResultGridAreas).OrderBy(r => r.Time).FirstOrDefault();

        public Circuit Circuit
        {
            get => this.circuit;
            set
            {
                // Reference comparison: assigning the same instance does nothing, so the overlay
                // is not rebuilt.
                if (value == this.circuit)
                {
                    return;
                }

                // The field is stored before the service is called, so the service and any
                // property-change handlers see the new circuit.
                this.circuit = value;
                (this.GetService() as LapTimingPluginService).SetCircuitOverlay(this, this.circuit);
                this.RaisePropertyChanged(nameof(Circuit));

            }
        }

        public List<Circuit> NewCircuits
        {
            get => this.newCircuits;
            set
            {
                if (value == this.newCircuits)
                {
                    return;
                }

                this.newCircuits = value;
                this.RaisePropertyChanged(nameof(this.NewCircuits));

            }
        }

        /// <summary>
        /// Builds CommonApplicationData\Melmevo\CIR Files and returns it only if the directory
        /// exists, so callers must handle null.
        /// </summary>
        internal string CircuitDatabaseFolder
        {
            get
            {
                string programDataPath = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
                string vboxMotorsportDatabaseFolder = Path.Combine(programDataPath, "Melmevo", "CIR Files");
                if (Directory.Exists(vboxMotorsportDatabaseFolder))
                {
                    return vboxMotorsportDatabaseFolder;
                }

                return null;
            }
        }

        internal bool UserSelectedDatum
        {
            get => this.userSelectedDatum;
            set
            {
                // Assigning an unchanged value raises no notification.
                if (value == this.userSelectedDatum)
                { return; }
                this.userSelectedDatum = value;
                this.RaisePropertyChanged(nameof(this.UserSelectedDatum));
            }
        }

        /// <summary>
        /// These are plain auto-properties with no change notification, so setting them does not
        /// refresh any bindings.
        /// </summary>
        internal int PositionIndex { get; set; }
        internal double LapStartTime { get; set; }
        internal LapTimingRunResult ReferenceLap { get; set; }
        internal bool CircuitDetermined { get; set; }
        internal int LapStartPosition { get; set; }
        internal int LastStartPosition { get; set; }
        internal int PositionOffset { get; set; }
        /// <summary>
        /// Starts as an empty list, unlike ReferenceRecord and ReferenceLocations, which stay null
        /// until assigned.
        /// </summary>
        internal List<Melmevo.SessionManager.GNSSGroupChannelsRecord> RecordsBuffer { get; set; } = new List<Melmevo.SessionManager.GNSSGroupChannelsRecord>();

        internal List<Melmevo.SessionManager.GNSSGroupChannelsRecord> ReferenceRecord { get; set; }
        internal List<Geodetics.Geodetic?> ReferenceLocations { get; set; }

        internal int LastIndex { get; set; }
        #endregion Properties

    }


}
