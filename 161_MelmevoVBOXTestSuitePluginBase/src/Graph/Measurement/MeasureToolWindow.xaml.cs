/*
 * Builds the rows of a measurement table from graph data points and shows them in a WPF window. A
 * MeasurementSeries holds one MeasurementItem per channel added to it. Each item reduces its point
 * list to formatted start, end, difference, maximum, minimum and average strings when it is
 * constructed. The window binds to a view model and hands it the Copy routine. A click on a
 * Maximum or Minimum cell becomes a cursor move: the item passes that point's X value to its
 * series, which forwards it to the view model.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Ribbon;
using System.Windows.Input;
using System.Windows.Media;
using Melmevo.Core;
using Melmevo.DataSource;
using Melmevo.FileRoutines;
using Melmevo.SessionManager;
using Melmevo.Utilities;

namespace Melmevo.VBOXTestSuite.PluginBase.Graph.Measurement
{
    /// <summary>
    /// One table row for one channel over a range; every value is computed and formatted once in
    /// the constructor, and the properties only read the stored results.
    /// </summary>
    public class MeasurementItem : IMeasurementItem
    {

       
        private IMeasurementSeries parent;

        private ChannelInfo channelInfo;

        private string units;
        private string startValue;
        private string endValue;
        private string difference;
        /// <summary>
        /// Each pairs the formatted Y text with the X of the point where it occurred, so a click
        /// can move the cursor there; NaN marks that there is no position.
        /// </summary>
        private Tuple<string, double> maximum;
        private Tuple<string, double> minimum;
        private string average;
        
        public MeasurementItem(ChannelInfo channelInfo, List<GraphDataPoint> pts, IMeasurementSeries parent, bool startpointInterpolated, bool endpointInterpolated)
        {
            this.channelInfo = channelInfo;
            this.parent = parent;
            ParameterUnitType unitType = channelInfo.Channel.GetUnitTypeForChannel();
            units = CommonFunctions.Instance.GetUnitStringForUnitType(unitType);
            if (!String.IsNullOrEmpty(units))
            {
                units = " (" + units + ")";
            }
            // With no points every column shows "--", and the NaN positions stop ChannelSelected
            // from moving the cursor.
            if (pts == null || pts.Count == 0)
            {
                startValue = "--";
                endValue = "--";
                difference = "--";
                maximum = new Tuple<string, double>("--", Double.NaN);
                minimum = new Tuple<string, double>("--", Double.NaN);
                average = "--";
                return;
            }

            // Start, end, maximum and minimum are taken before any trimming, so they include
            // interpolated endpoints. Example: Y values 2, 4, 6, 8 with both ends interpolated
            // give start 2, end 8, difference 6, maximum 8 and minimum 2, while the average is
            // taken over 4 and 6 only and comes to 5.
            double start = pts[0].Y;
            double end = pts[pts.Count-1].Y;
            // On ties the earlier point is kept, since only a strictly larger (or smaller) Y
            // replaces the current one.
            var max = pts.Aggregate((currentMax, point) => point.Y > currentMax.Y ? point : currentMax);
            var min = pts.Aggregate((currentMin, point) => point.Y < currentMin.Y ? point : currentMin);

            // RemoveAt changes the list the caller passed in, not a copy.
            if (startpointInterpolated == true && pts.Count > 1)
            {
                pts.RemoveAt(0);
            }
            if (endpointInterpolated == true && pts.Count > 1)
            {
                pts.RemoveAt(pts.Count - 1);
            }

            // At least one point is always kept, so with too few points an interpolated endpoint
            // stays in the average.
            var avg = pts.Average(c => c.Y);
            
            startValue = this.channelInfo.GetChannelValueAsStringWithoutUnitConversion(start);
            endValue = this.channelInfo.GetChannelValueAsStringWithoutUnitConversion(end);
            difference = this.channelInfo.GetChannelValueAsStringWithoutUnitConversion(end - start);

            // For the trigger-time channel and for channels named "Distance" or "Elapsed time",
            // only start, end and difference are shown; the other three columns hold "--" with no
            // position.
            if (this.channelInfo.StandardChannel == VBoxChannel.TriggerTimeSec || this.channelInfo.ChannelName == "Distance" || this.channelInfo.ChannelName == "Elapsed time")
            {
                maximum = new Tuple<string, double>("--", Double.NaN);
                minimum = new Tuple<string, double>("--", Double.NaN);
                average = "--";
            }
            else
            {
                maximum = new Tuple<string, double>(this.channelInfo.GetChannelValueAsStringWithoutUnitConversion(max.Y), max.X);
                minimum = new Tuple<string, double>(this.channelInfo.GetChannelValueAsStringWithoutUnitConversion(min.Y), min.X);
                average = this.channelInfo.GetChannelValueAsStringWithoutUnitConversion(avg, floatValueForIntegerChannel: true);
            }        
        }

        public string ChannelNameWithUnits
        {
            get { return channelInfo.Caption; }
        }

        public string StartValue
        {
            get { return startValue; }
        }

        public string EndValue
        {
            get { return endValue; }
        }

        public string Difference
        {
            get { return difference; }
        }

        public string Maximum
        {
            get { return maximum.Item1; }
        }

        public string Minimum
        {
            get { return minimum.Item1; }
        }

        public string Average
        {
            get { return average; }
        }

        /// <summary>
        /// Only the Maximum and Minimum columns carry a position; any other column, or a
        /// placeholder value, leaves the cursor unchanged. The request goes to the owning series,
        /// which passes it on to the window's view model.
        /// </summary>
        public void ChannelSelected(MeasureToolColumn column)
        {
            var value = "--";
            double xValue = Double.NaN;
            switch (column)
            {
                case MeasureToolColumn.Maximum:
                    value = maximum.Item1;
                    xValue = maximum.Item2;
                    break;
                case MeasureToolColumn.Minimum:
                    value = minimum.Item1;
                    xValue = minimum.Item2;
                    break;
                default:
                    break;
            }
            if (value.Equals("--") || Double.IsNaN(xValue))
                return;
            parent?.RequestUpdateCursorToPosition(xValue);
        }
    }

    /// <summary>
    /// Groups the measurement rows of one session or series under a caption and a colour, and
    /// relays cursor requests from its rows to the view model.
    /// </summary>
    public class MeasurementSeries : IMeasurementSeries
    {
        private string caption;
        private List<IMeasurementItem> items;
        private string sessionTitle;
        private string seriesKey;
        private string sessionKey;
        private bool isSesssionSeries;
        private Brush color;
        private IMeasureToolWindowViewModel parent;
        public MeasurementSeries(string sessionTitle, string seriesKey, string sessionKey, string seriesName, Brush color, IMeasureToolWindowViewModel parent)
        {
            this.parent = parent;
            this.sessionTitle = sessionTitle;
            this.seriesKey = seriesKey;
            this.sessionKey = sessionKey;
            // A series whose name equals its session title is treated as the session itself and is
            // captioned with the name alone. Otherwise the caption joins both: for example,
            // session "Run1" with series "Lap 2" gives "Run1-Lap 2".
            this.isSesssionSeries = sessionTitle == seriesName;
            if (!isSesssionSeries)
            {
                this.caption = sessionTitle + "-" + seriesName;
            }
            else
            {
                this.caption = seriesName;
            }

           
            this.color = color;
            items = new List<IMeasurementItem>();
        }

        /// <summary>
        /// Each call appends a row with no check for duplicate channels, and the row's constructor
        /// may trim the point list that is passed in.
        /// </summary>
        public void Add(ChannelInfo channel, List<GraphDataPoint> pts, bool startpointInterpolated, bool endpointinterpolated)
        {
            items.Add(new MeasurementItem(channel, pts,this, startpointInterpolated, endpointinterpolated));
        }

        public bool IsSesssionSeries
        {
            get { return isSesssionSeries; }
        }

        public string SessionTitle
        {
            get { return sessionTitle; }
        }

        public string SeriesKey
        {
            get { return seriesKey; }
        }

        public string SessionKey
        {
            get { return sessionKey; }
        }

        public string Caption
        {
            get
            {
                return caption;
            }
        }

        /// <summary>
        /// Returns the live list, so changes made by callers show up in this series.
        /// </summary>
        public List<IMeasurementItem> Items
        {
            get
            {
                return items;
            }
        }

        public Brush Color
        {
            get { return color; }
        }

        public void RequestUpdateCursorToPosition(double newPosition)
        {
            parent?.RequestUpdateCursorToPosition(newPosition);
        }
    }

    public partial class MeasureToolWindow : Window
    {

        public MeasureToolWindow(MeasureToolWindowViewModel vm)
        {
            InitializeComponent();
            DataContext = vm;
            // Giving the view model the Copy delegate lets it trigger copying of the grid, which
            // only this window can reach.
            vm.CopyContents = new Action(Copy);

        }

        /// <summary>
        /// Maps the clicked cell's display position to a MeasureToolColumn by comparing it with the
        /// enum's integer values. The grid's column order must therefore match those values, and
        /// reordering columns changes which clicks move the cursor. The casts throw unless the
        /// sender is a cell whose row is a MeasurementItem.
        /// </summary>
        internal void MeasurementValueSelected(object sender, MouseButtonEventArgs e)
        {
            var cell = (DataGridCell) sender;
            var data = (MeasurementItem) cell.DataContext;
            int columnIndex = cell.Column.DisplayIndex;
            var item = MeasureToolColumn.other;
            switch (columnIndex)
            {
                case (int) MeasureToolColumn.Maximum:
                    item = MeasureToolColumn.Maximum;
                    break;
                case (int) MeasureToolColumn.Minimum:
                    item = MeasureToolColumn.Minimum;
                    break;
                default:
                    break;
            }

            data.ChannelSelected(item);
        }
        /// <summary>
        /// The DataGrid copy command copies only the selected cells, so every cell is selected
        /// first and the selection is cleared afterwards. Closing the split button then dismisses
        /// its drop-down.
        /// </summary>
        private void Copy()
        {
            measurementGrid.SelectAll();
            ApplicationCommands.Copy.Execute(null, measurementGrid);
            measurementGrid.UnselectAll();
            spltBtn.IsOpen = false;
        }
    }
}
