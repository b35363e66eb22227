using System;
using System.Collections.Generic;

namespace Melmevo.VBOXTestSuite.PluginBase
{
    /// <summary>
    /// A report header base which contain the Session data overall single run session.
    /// </summary>
    /// <typeparam name="SessionDataClass">The type of the session data.</typeparam>
    /// <typeparam name="SettingsClass">The type of the settings.</typeparam>
    /// <seealso cref="ReportHeaderBase" />
    public class ReportHeaderBase<SessionDataClass, SettingsClass> : ReportHeaderBase where SessionDataClass : SessionDataBase
                                                                                      where SettingsClass : Settings.SettingsBase
    {
        #region Fields & Constructors
        /// <summary>
        /// Only one of sessionData and sessionDataCollection is set, depending on which constructor
        /// ran. The other stays null.
        /// </summary>
        private SettingsClass settings;
        private SessionDataClass sessionData;
        private Dictionary<string, SessionDataClass> sessionDataCollection;
        /// <summary>
        /// Initializes a new instance of the <see cref="ReportHeaderBase{SessionDataClass, SettingsClass}"/> class.
        /// </summary>
        /// <param name="sessionData">The session data.</param>
        /// <param name="settings">The settings.</param>
        /// <param name="title">The title.</param>
        public ReportHeaderBase(SessionDataClass sessionData, SettingsClass settings, Func<string> title)
            : base(title)
        {
            this.settings = settings;
            this.sessionData = sessionData;
        }
        /// <summary>
        /// Initializes a new instance of the <see cref="ReportHeaderBase{SessionDataClass, SettingsClass}"/> class.
        /// </summary>
        /// <param name="sessionDataCollection">The session data collection.</param>
        /// <param name="settings">The settings.</param>
        /// <param name="title">The title.</param>
        public ReportHeaderBase(System.Collections.Generic.Dictionary<string, SessionDataClass> sessionDataCollection, SettingsClass settings, Func<string> title)
            : base(title)
        {
            this.settings = settings;
            this.sessionDataCollection = sessionDataCollection;
        }
        #endregion
        #region Functions
        /// <summary>
        /// Gets the session data.
        /// </summary>
        /// <param name="sessionKey">The session key.</param>
        /// <returns></returns>
        public SessionDataClass GetSessionData(string sessionKey)
        {
            // A null sessionKey makes ContainsKey throw when a collection is present. An unknown
            // key falls back to sessionData, which is null when the collection constructor was
            // used.
            if (sessionDataCollection != null && sessionDataCollection.ContainsKey(sessionKey))
            {
                return sessionDataCollection[sessionKey];
            }

            return sessionData;
        }
        #endregion
        #region Properties
        /// <summary>
        /// Gets the settings.
        /// </summary>
        /// <value>
        /// The settings.
        /// </value>
        public SettingsClass Settings
        {
            get
            {
                return settings;
            }
        }
        #endregion
    }

    /// <summary>
    /// A base class for creating report header data for PDF reporting purpose. which may include Session data, Run data, graph and map images  
    /// </summary>
    public abstract class ReportHeaderBase
    {
        private string[] graphImages;
        private List<Graph.GraphAreaViewModel> reportGraphData;

        /// <summary>
        /// Map image paths cached per run group, so each group is drawn once per header. The cache
        /// is never cleared here.
        /// </summary>
        private Dictionary<string, string> runImages = new Dictionary<string, string>();
        private List<ReportDataBase> childrenReportDataRowList = new List<ReportDataBase>();
        private Func<string> title;
        private string automatedExportStamp;
        private bool isPdfAutoExportMode;
        private string reportExportTimeStamp;

        /// <summary>
        /// Initializes a new instance of the <see cref="ReportHeaderBase"/> class.
        /// </summary>
        /// <param name="title">The title.</param>
        public ReportHeaderBase(Func<string> title)
        {
            this.title = title;
        }

        /// <summary>
        /// Gets the children report data row list.
        /// </summary>
        /// <value>
        /// The children report data row list.
        /// </value>
        public List<ReportDataBase> ChildrenReportDataRowList
        {
            get
            {
                return childrenReportDataRowList;
            }
        }

        /// <summary>
        /// Gets or sets the report graph data which contains TestSeries as data source.
        /// </summary>
        /// <value>
        /// The report graph data.
        /// </value>
        public List<Graph.GraphAreaViewModel> ReportGraphData
        {
            get { return reportGraphData; }
            set { reportGraphData = value; }
        }

        /// <summary>
        /// Gets the run image.
        /// </summary>
        /// <param name="detail">The detail.</param>
        /// <returns></returns>
        internal string GetRunImage(MultipleRunsTest.RunDrawDetail detail)
        {
            // Keyed on detail.Group. A null group makes the dictionary lookup throw.
            if (runImages.ContainsKey(detail.Group))
                return runImages[detail.Group];

            // created Map Image for PDF reporting
            List<MultipleRunsTest.RunDrawDetail> runDetails = new List<MultipleRunsTest.RunDrawDetail>();
            foreach (var child in ChildrenReportDataRowList)
            {
                // Aggregate rows are left out, so the map shows only individual runs of the
                // requested group.
                if (child is MultipleRunsTest.MultipleRunsReportDataBase mchild && mchild.IsAggregate == false)
                {
                    var imdetail = mchild.RunImageDetail;
                    if (imdetail != null && imdetail.Group == detail.Group)
                    {
                        // Writes session key, run and colour into each child's own RunImageDetail
                        // object, so the detail objects are changed as a side effect of drawing.
                        imdetail.SessionKey = mchild.SessionKey;
                        imdetail.Run = mchild.TestResult.Run;
                        // A colour is only filled in when none was set. A preset colour wins over
                        // the run's line colour.
                        if (!imdetail.Color.HasValue)
                        {
                            // The line colour is a WPF brush, so it is read through the
                            // dispatcher. Invoke blocks until the lambda has run, so the colour is
                            // set before the detail is added.
                            Melmevo.Core.Win.Helper.ApplicationCurrentDispatcher.Invoke(() =>
                            {
                                if (mchild.TestResult.LineColor is System.Windows.Media.SolidColorBrush lineColor)
                                {
                                    imdetail.Color = lineColor.Color;
                                }
                                else
                                {
                                    // Any non-solid or null brush falls back to black, so every
                                    // drawn run has a colour.
                                    imdetail.Color = System.Windows.Media.Colors.Black;
                                }
                            });

                        }
                        runDetails.Add(imdetail);
                    }
                }
            }
            // Assigned inside the dispatcher lambda. Because Invoke is synchronous, the path is
            // known after the call. The "file:" plus three backslashes prefix is added afterwards
            // to form a file URL.
            string tmpPngFile = null;
            Melmevo.Core.Win.Helper.ApplicationCurrentDispatcher.Invoke(() =>
            {
                // Drawing and saving happen on the dispatcher thread because the generator works
                // with the plugin's UI objects.
                Map.MapImageGenerator mapImageGenerator = new Map.MapImageGenerator(Plugin, runDetails);
                mapImageGenerator.Draw();
                // A GUID name in the temp folder makes each group's image a new file. Nothing here
                // deletes these files.
                tmpPngFile = System.IO.Path.Combine(System.IO.Path.GetTempPath(), Guid.NewGuid().ToString() + ".png");
                mapImageGenerator.SaveToPngFile(tmpPngFile);
            });
            // Return imagePath
            tmpPngFile = "file:\\\\\\" + tmpPngFile;
            // The check keeps Add from throwing if the same group was stored while the image was
            // being drawn.
            if (!runImages.ContainsKey(detail.Group))
                runImages.Add(detail.Group, tmpPngFile);

            return tmpPngFile;
        }

        /// <summary>
        /// Gets the graph images.
        /// </summary>
        /// <value>
        /// The graph images.
        /// </value>
        public string[] GraphImages
        {
            get
            {
                return graphImages;
            }
            // Set internally only. ReportDataBase copies the array when it is constructed, so it
            // must be set before rows are created.
            internal set { graphImages = value; }
        }
        /// <summary>
        /// Gets or sets the plugin.
        /// </summary>
        /// <value>
        /// The plugin.
        /// </value>
        internal PluginViewModelBase Plugin
        {
            get; set;
        }
        /// <summary>
        /// Gets the automated export stamp image.
        /// </summary>
        /// <value>
        /// The automated export stamp image.
        /// </value>
        public string AutomatedExportStampImage
        {
            get { return automatedExportStamp; }
            set { automatedExportStamp = value; }
        }
        /// <summary>
        /// Gets a value indicating whether this instance is PDF auto export mode.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance is PDF auto export mode; otherwise, <c>false</c>.
        /// </value>
        public bool IsPdfAutoExportMode
        {
            get { return isPdfAutoExportMode; }
            set { isPdfAutoExportMode = value; }
        }
        /// <summary>
        /// Gets or sets the report export time stamp which is used to create previously exported report file in a report tools for all exports.
        /// </summary>
        /// <value>
        /// The report export time stamp.
        /// </value>
        internal string ReportExportTimeStamp
        {
            get { return reportExportTimeStamp; }
            set { reportExportTimeStamp = value; }
        }
        /// <summary>
        /// Gets the title of the report header.
        /// </summary>
        /// <value>
        /// The title.
        /// </value>
        public string Title
        {
            // Invokes the delegate on every read. A null delegate passed to the constructor throws
            // here, not at construction.
            get { return title(); }
        }


        #region ReportSettings
        /// <summary>
        /// Gets a value indicating whether [Report Graph Screenshot as Image].
        /// </summary>
        /// <value>
        ///   <c>true</c> if [uses graph screen shotas image in report]; otherwise, <c>false</c>.
        /// </value>
        protected virtual internal bool UsesGraphScreenShotAsImageInReport
        {
            get
            {
                // By default graph screenshots are not used as report images. Derived headers
                // override this to opt in.
                return false;
            }
        }
        /// <summary>
        /// Gets a value indicating whether [Return OnlyUser Selected TestResults To Report].
        /// </summary>
        /// <value>
        ///   <c>true</c> if [return only selected test results to report]; otherwise, <c>false</c>.
        /// </value>
        protected virtual internal bool ReturnOnlySelectedTestResultsToReport
        {
            get
            {
                // By default only the test results the user selected are reported.
                return true;
            }
        }
        /// <summary>
        /// Gets a value indicating whether [Return UnselectedAggregate Rows To ReportInCategorised TestResults].
        /// </summary>
        /// <value>
        ///   <c>true</c> if [return unselected aggregate rows to report in categorised test results]; otherwise, <c>false</c>.
        /// </value>
        protected virtual internal bool ReturnUnselectedAggregateRowsToReportInCategorisedTestResults
        {
            get
            {
                // By default, unselected aggregate rows of categorised results are left out of the
                // report.
                return false;
            }
        }
        #endregion
    }
}
