/*
 * Shows a plugin's report in a hosted report viewer, first turning each graph view model from the
 * report header into a PNG that the report can show. With graph data, the mask's Loaded event
 * starts a loop. PrepareGraph binds the next view model to the chart and starts a one-shot timer.
 * The timer callback exports the chart on the dispatcher and calls PrepareGraph again, until the
 * queue is empty and LoadReport runs. Without graphs, LoadReport runs from the window's or the
 * mask's Loaded event. When an export timestamp is set, LoadReport also writes a PDF at once, and
 * an Excel file after the viewer's first rendering completes.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Forms.Integration;
using Microsoft.Reporting.WinForms;
using Melmevo.Core;
using Melmevo.Core.Win;
using Melmevo.DataSource;
using Melmevo.VBOXTestSuite.PluginBase.Graph;
using Melmevo.VBOXTestSuite.PluginBase.Properties;
using Melmevo.WPF.Utilities;
namespace Melmevo.VBOXTestSuite.PluginBase {
    public partial class ReportWindow : Window
    {
        /// <summary>
        /// Report definition stream, read by LoadReportDefinition in LoadReport.
        /// </summary>
        private readonly Stream embeddedReport;
        private readonly ReportHeaderBase reportHeaderObject;
        /// <summary>
        /// file: paths of the exported chart PNGs, in graph order; handed to the header as
        /// GraphImages once every graph is done.
        /// </summary>
        private List<string> graphImages;
        private Dictionary<Type, IEnumerable<ReportDataBase>> rows;
        /// <summary>
        /// One-shot timer between binding a graph and exporting it; disposed and cleared when it
        /// fires.
        /// </summary>
        private System.Threading.Timer waitTimer;
        /// <summary>
        /// Graphs still to be rendered, consumed from the front by PrepareGraph.
        /// </summary>
        private List<GraphAreaViewModel> graphvmCollection;
        private PluginViewModelBase parent;
        /// <summary>
        /// Picks the start-up path. With graphs, or with an export timestamp, the work waits for
        /// the mask's Loaded event. Otherwise the viewer is shown at once and the report loads when
        /// the window is loaded.
        /// </summary>
        public ReportWindow(Stream embeddedReport, ReportHeaderBase reportParameterObject, PluginViewModelBase parent)
        {
            this.InitializeComponent();
            this.parent = parent;
            this.embeddedReport = embeddedReport;
            this.reportHeaderObject = reportParameterObject;
            this.reportHeaderObject.Plugin = parent;
            this._reportViewer.LocalReport.DisplayName = string.Format(Properties.Resources.ReportExportFileName, parent.Title);
            if (reportParameterObject.ReportGraphData != null && reportParameterObject.ReportGraphData.Count > 0)
            {
                this.maskOverGraph.Loaded += this.maskovergraph_Loaded;
            }
            else
            {
                this.chartBorder.Visibility = Visibility.Collapsed;
                this.LegendControl.Visibility = Visibility.Collapsed;
                // With no graphs and no timestamp, no mask is needed. With a timestamp, the mask
                // stays visible during the PDF export, and maskovergraph_Loaded goes straight to
                // LoadReport because there is no graph data.
                if (string.IsNullOrEmpty(this.reportHeaderObject.ReportExportTimeStamp))
                {
                    this.maskOverGraph.Visibility = Visibility.Collapsed;
                    this.host.Visibility = Visibility.Visible;
                    this.Loaded += this.Window_Loaded;
                }
                else
                {
                    this.maskOverGraph.Loaded += this.maskovergraph_Loaded;
                }
            }
        }
        private Dictionary<string, string> GetColumnNames(Type datarowType)
        {
            Dictionary<string, string> columns = new Dictionary<string, string>();
            PropertyInfo[] properties = datarowType.GetProperties(BindingFlags.Public | BindingFlags.Instance);
            foreach (var property in properties)
            {
                if (!property.CanRead)
                {
                    continue;
                }
                var description = Attribute.GetCustomAttribute(property, typeof(LocalizableDescriptionAttribute)) as LocalizableDescriptionAttribute;
                var unitType = Attribute.GetCustomAttribute(property, typeof(UnitTypeAttribute)) as UnitTypeAttribute;
                string displayName = description == null ? property.Name : description.Description;
                if (unitType != null)
                {
                    string displayunit = string.Empty;
                    switch (unitType.UnitType)
                    {
                        case ParameterUnitType.Acceleration:
                            displayunit = UnitsCache.AccelUnitText;
                            break;
                        case ParameterUnitType.Angle:
                            displayunit = UnitsCache.AngleUnitText;
                            break;
                        case ParameterUnitType.Distance:
                            displayunit = UnitsCache.DistanceUnitText;
                            break;
                        case ParameterUnitType.Latitude:
                        case ParameterUnitType.Longitude:
                            displayunit = UnitsCache.LatLongUnitText;
                            break;
                        case ParameterUnitType.Temperature:
                            displayunit = UnitsCache.TempUnitText;
                            break;
                        case ParameterUnitType.Pressure:
                            displayunit = UnitsCache.PressureUnitText;
                            break;
                        case ParameterUnitType.Mass:
                            displayunit = UnitsCache.MassUnitText;
                            break;
                        case ParameterUnitType.Sound:
                            displayunit = UnitsCache.SoundUnitText;
                            break;
                        case ParameterUnitType.Speed:
                            displayunit = UnitsCache.SpeedUnitText;
                            break;
                        default:
                            break;
                    }
                    displayName += " (" + displayunit + ")";
                }
                columns.Add(property.Name, displayName);
            }
            return columns;
        }
        /// <summary>
        /// Releases the local report, then the WinForms viewer, then the WindowsFormsHost that
        /// contains it.
        /// </summary>
        private void Window_Closed(object sender, EventArgs e)
        {
            this._reportViewer.LocalReport.Dispose();
            this._reportViewer.Dispose();
            this.host.Dispose();
        }
        /// <summary>
        /// Entry point of the graph loop; it copies the header's graph list so the header's own
        /// list is not consumed by RemoveAt in PrepareGraph.
        /// </summary>
        private void maskovergraph_Loaded(object sender, RoutedEventArgs e)
        {
            if (reportHeaderObject.ReportGraphData != null && reportHeaderObject.ReportGraphData.Count > 0)
            {
                this.graphImages = new List<string>();
                this.graphvmCollection = new List<GraphAreaViewModel>();
                this.graphvmCollection.AddRange(this.reportHeaderObject.ReportGraphData);
                this.PrepareGraph();
            }
            else
            {
                this.LoadReport();
            }
        }
        /// <summary>
        /// Handles one graph per call, or finishes the loop when the queue is empty; each call with
        /// graphs left ends by starting the timer whose callback calls back here.
        /// </summary>
        private void PrepareGraph()
        {
            if (this.graphvmCollection.Count > 0)
            {
                this.chartControl.DataContext = this.graphvmCollection[0];
                // The legend is as wide as the widest suggested session header width. Anything
                // under 145 is replaced by 145 less the legend's horizontal margins, e.g. margins
                // of 5 and 5 give 135.
                double maxWidth = this.graphvmCollection[0].SessionInfos.Max(c => c.SuggestedHeaderWidthInReport);
                double numberOfRows = 0, numberOfHeaders = 0;
                foreach (PluginLevelSessionInfo pluginLevelSessionInfo in this.graphvmCollection[0].SessionInfos)
                {
                    if (this.graphvmCollection[0].ShowAverageGraphOnly)
                    {
                        numberOfRows += pluginLevelSessionInfo.AverageRegions.Count(c => c.IsSelected) + 1;
                    }
                    else if (this.graphvmCollection[0].WholeSessionMode)
                    {
                        numberOfRows += pluginLevelSessionInfo.NonAggregateRegions.Count(c => c.IsSelected) + 1;
                    }
                    else
                    {
                        numberOfRows += pluginLevelSessionInfo.Regions.Count(c => c.IsSelected) + 1;
                    }
                    if (pluginLevelSessionInfo.Regions.Count(c => c.IsSelected) > 0)
                    {
                        numberOfHeaders += 2;
                    }
                }
                if (maxWidth < 145)
                {
                    maxWidth = 145 - this.LegendControl.Margin.Left - this.LegendControl.Margin.Right;
                }
                this.LegendControl.Width = maxWidth;
                this.LegendControl.DataContext = this.graphvmCollection[0];
                // A view model that is not yet active is initiated and flagged as active and
                // chart-loaded before it is captured.
                if (!this.graphvmCollection[0].IsActive)
                {
                    this.graphvmCollection[0].SessionInitiated();
                    this.graphvmCollection[0].IsActive = true;
                    this.graphvmCollection[0].ChartLoaded = true;
                }
                var average = this.graphvmCollection[0].ShowAverageGraphOnly;
                // The view model is dequeued before the wait, so the next PrepareGraph call sees
                // the following graph.
                this.graphvmCollection.RemoveAt(0);
                CommandHelper.DoEvents(System.Windows.Threading.DispatcherPriority.ContextIdle);
                // The export happens only after the dispatcher has drained to ContextIdle and this
                // one-shot timer has elapsed: 2000 ms when only the average graph is shown, 500 ms
                // otherwise.
                this.waitTimer = new System.Threading.Timer(this.CallBackAfterFewSeconnds, null, average ? 2000 : 500, System.Threading.Timeout.Infinite);
            }
            else
            {
                // All graphs are captured: hide the chart area and mask, show the viewer host, and
                // publish the image paths on the header before the report loads and reads them.
                this.chartBorder.Visibility = Visibility.Collapsed;
                this.LegendControl.Visibility = Visibility.Collapsed;
                this.maskOverGraph.Visibility = Visibility.Collapsed;
                this.host.Visibility = Visibility.Visible;
                this.reportHeaderObject.GraphImages = this.graphImages.ToArray();
                CommandHelper.DoEvents(System.Windows.Threading.DispatcherPriority.Background);
                this.LoadReport();
            }
        }
        /// <summary>
        /// Runs on a thread-pool thread, so the chart export is marshalled onto the application
        /// dispatcher.
        /// </summary>
        private void CallBackAfterFewSeconnds(object state)
        {
            // Disposing the timer stops it from ever firing again; the field is cleared for the
            // next PrepareGraph call.
            if (this.waitTimer != null)
            {
                this.waitTimer.Dispose();
                this.waitTimer = null;
            }
            Helper.ApplicationCurrentDispatcher.Invoke(() =>
            {
                // Each graph gets its own temp file name, numbered by its position, and a stale
                // file of that name is deleted first. graphImages holds only the path, and each
                // entry points at its own file.
                var sourceImage = System.IO.Path.GetTempPath() + "\\ChartImage" + this.graphImages.Count + ".png";
                if (File.Exists(sourceImage))
                {
                    File.Delete(sourceImage);
                }
                this.chartWithLegend.ExportToImage(sourceImage, GraphicsFileFormat.PNG);
                // The path gets a file: prefix and three backslashes so the report can load it as
                // an external image, which LoadReport allows through EnableExternalImages.
                string image = "file:\\\\\\" + sourceImage;
                this.graphImages.Add(image);
                // Continues the loop from inside the dispatcher call.
                PrepareGraph();
            });
        }
        /// <summary>
        /// Builds one data set per report data type from the plugin's service, binds them to the
        /// embedded definition, optionally auto-exports, then refreshes the viewer.
        /// </summary>
        private void LoadReport()
        {
            Assembly.Load("Microsoft.VisualBasic");
            this.rows = new Dictionary<Type, IEnumerable<ReportDataBase>>();
            // Dictionary.Add throws ArgumentException if ReportDatabaseTypes lists the same type
            // twice.
            foreach (Type dbType in this.parent.ReportDatabaseTypes)
            {
                rows.Add(dbType, this.parent.GetService().GetReportDataSet(this.parent, dbType, this.reportHeaderObject));
            }

            this._reportViewer.ProcessingMode = ProcessingMode.Local;
            this._reportViewer.LocalReport.LoadReportDefinition(this.embeddedReport);
            this._reportViewer.LocalReport.EnableExternalImages = true;
            this._reportViewer.LocalReport.Refresh();
            foreach (Type dbType in this.rows.Keys)
            {
                ReportDataSource rds = new ReportDataSource();
                // The data source is named after the type's simple name, so the report
                // definition's dataset names must match the type names.
                rds.Name = dbType.Name;
                var newRow = rows[dbType];
                if (newRow != null)
                {
                    // Non-aggregate multiple-run rows are numbered per SessionName in enumeration
                    // order, starting at 1. Sessions A, A, B, A become 1, 2, 1, 3; aggregate and
                    // other rows keep their RowNo.
                    Dictionary<string, int> rowNo = new Dictionary<string, int>();
                    foreach (var r in newRow)
                    {
                        if (r is MultipleRunsTest.MultipleRunsReportDataBase && !((MultipleRunsTest.MultipleRunsReportDataBase)r).IsAggregate)
                        {
                            int count = 1;
                            string key = ((MultipleRunsTest.MultipleRunsReportDataBase)r).SessionName;
                            if (rowNo.ContainsKey(key))
                            {
                                count = rowNo[key] + 1;
                                rowNo[key] = count;
                            }
                            else
                            {
                                rowNo.Add(key, count);
                            }
                            ((MultipleRunsTest.MultipleRunsReportDataBase)r).RowNo = count;
                        }
                    }
                }

                rds.Value = this.rows[dbType];
                this._reportViewer.LocalReport.DataSources.Add(rds);
            }
            // Auto-export mode: a non-empty timestamp triggers a PDF written at once and an Excel
            // file once the viewer has rendered.
            if (!string.IsNullOrEmpty(this.reportHeaderObject.ReportExportTimeStamp))
            {
                CommandHelper.DoEvents(System.Windows.Threading.DispatcherPriority.ContextIdle);
                // Export file as PDF file to the specified location.
                var pdfFilename = this.GetReportAutioExportFileName("pdf");                
                // The flag is set only around the PDF render and cleared further down, so the
                // on-screen report and the later Excel export are rendered without it.
                this.reportHeaderObject.IsPdfAutoExportMode = true;
                Size? pdfSize = this.parent.GetService().GetReportAutoExportPdfSizeInInches(this.parent);
                // With a size such as 11 by 8.5 inches, this yields PageHeight 11.00in and
                // PageWidth 8.50in. Without a size, deviceInfo is null and the renderer uses the
                // report's own page settings.
                string deviceInfo = pdfSize == null ? null : $"<DeviceInfo><PageHeight>{pdfSize.Value.Height:0.00}in</PageHeight><PageWidth>{pdfSize.Value.Width:0.00}in</PageWidth></DeviceInfo>";
                var bytes = this._reportViewer.LocalReport.Render("PDF", deviceInfo);
                File.WriteAllBytes(pdfFilename, bytes);
                // Show the report.
                this.maskOverGraph.Visibility = Visibility.Collapsed;
                this.host.Visibility = Visibility.Visible;
                this.parent.ReportExported = true;
                // The Excel export waits for the viewer's rendering started by RefreshReport
                // below.
                this._reportViewer.RenderingComplete += this._reportViewer_RenderingComplete;
            }
            // Clears the stamp image and the PDF flag so the interactive view does not show them.
            this.reportHeaderObject.AutomatedExportStampImage = string.Empty;
            this.reportHeaderObject.IsPdfAutoExportMode = false;
            this._reportViewer.Update();
            this._reportViewer.RefreshReport();
        }
        /// <summary>
        /// Writes the Excel copy into the same folder as the PDF, with the same base name.
        /// </summary>
        private void _reportViewer_RenderingComplete(object sender, RenderingCompleteEventArgs e)
        {
            // Unsubscribing first makes the Excel export run once, not again on later renderings
            // such as a user refresh.
            this._reportViewer.RenderingComplete -= this._reportViewer_RenderingComplete;
            var excelFilename = this.GetReportAutioExportFileName("xlsx");
            var excelBytes = this._reportViewer.LocalReport.Render("EXCELOPENXML");
            File.WriteAllBytes(excelFilename, excelBytes);
        }
        /// <summary>
        /// Builds folder\Title_Report_timestamp.extension, e.g. Title "Brake Test" with timestamp
        /// "123456" and "pdf" gives "Brake Test_Report_123456.pdf" in ReportExportingFolder.
        /// </summary>
        private string GetReportAutioExportFileName(string extension)
        {
            var filename = this.parent.Title + "_Report_" + reportHeaderObject.ReportExportTimeStamp;
            // Both invalid file name and invalid path characters are removed from the whole name,
            // title included, so a title like "A/B" becomes "AB".
            var invalidChars = new string(System.IO.Path.GetInvalidFileNameChars()) + new string(System.IO.Path.GetInvalidPathChars());
            for (int i = 0; i < invalidChars.Length; i++) 
            {
                char c = invalidChars[i];
                filename = filename.Replace(c.ToString(), string.Empty);
            }
            var folder = this.parent.ReportExportingFolder;
            // The export folder is created on demand before either file is written.
            if (!Directory.Exists(folder))
            {
                Directory.CreateDirectory(folder);
            }
            return $"{folder}\\{filename}.{extension}";
        }
        /// <summary>
        /// Used only when there are no graphs and no export timestamp; the report then loads
        /// directly once the window is loaded.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            this.LoadReport();
        }
    }
}
