using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using Melmevo.Charts;
using Melmevo.DataSource;
using Melmevo.DataTypes;
using Melmevo.DataTypes.Win;
using Melmevo.Maths;
using Melmevo.SessionManager;
using Melmevo.TestConditions;
using Melmevo.Utilities;
using Melmevo.VBOXTestSuite.PluginBase.Graph.Measurement;
using Melmevo.VBOXTestSuite.PluginBase.MultipleRunsTest;
using MelmevoCommand = Melmevo.Core.MelmevoCommand;

namespace Melmevo.VBOXTestSuite.PluginBase.Graph
{
    /// <summary>
    /// Action bound to left-button drag on the graph; only one mode is active at a time.
    /// </summary>
    public enum eMouseLeftButtonGraphToolMode
    {
        ZoomX,
        ZoomXY,
        Pan,
        SelectRange
    }

    /// <summary>
    /// Chooses the X-axis channel; None leaves series without an axis-based position.
    /// </summary>
    public enum eXAxixPositioningMode
    {
        UtcTime,
        ElapsedTime,
        Distance,

        /// <summary>
        /// The order of the elements in the Graph data might not refelect the actual time in the sesison,
        /// so to help positioning all the the elements, plugins can turn on this mode which means
        /// the use of a time channel will be completely ignore and a pseudo x axis channel would be appended and used
        /// to help layout of the series.
        /// </summary>
        PluginDefinedLinearChannel,
        /// <summary>
        /// Keep None last so existing numeric values of the other members do not shift.
        /// </summary>
        None
    }


    /// <summary>
    /// Interface to be used by Test and Non Test modes to add a channel groups list into the collection of  graph series.
    /// </summary>
    public interface IDynamicDetailedLegendSupportingChart
    {
        /// <summary>
        /// One entry per session shown in the detailed legend, each holding its regions.
        /// </summary>
        ObservableCollection<IGraphSession> Sessions { get; }

        /// <summary>
        /// When the selection is in whole session   mode with more than 1 session of data
        /// a detailed legend will be shown on the bottom of the graph
        /// </summary>
        bool HasMoreThanOneRegionSelected { get; }

        /// <summary>
        /// Kept alongside HasMoreThanOneRegionSelected so the legend can be hidden even when it
        /// could be shown.
        /// </summary>
        Boolean IsDetailedLegendVisible { get; set; }

        /// <summary>
        /// By selecting a custom legend item, the Graph Ui could swich to just show the average data only. 
        /// </summary>
        bool ShowAverageGraphOnly { get; set; }
        /// <summary>
        /// In whole session mode several regions can be selected at once, which can bring up the
        /// detailed legend.
        /// </summary>
        bool WholeSessionMode { get; set; }

        ObservableRangeCollection<IDataSeries> GraphData { get; set; }

        MelmevoCommand LegendCommand { get; set; }

        /// <summary>
        /// Series collection for the first graph pane.
        /// </summary>
        DataSeriesCollection ZeroIndexSeriesCollection { get; set; }
    }

    /// <summary>
    /// Kind of vertical or horizontal marker drawn on the graph; MaxRange and MinRange bound a
    /// value range.
    /// </summary>
    public enum GraphThresholdLineType
    {
        MaxRange,
        MinRange,
        EventMarker,
        AudioTag,
        MeasurementMarker,
        Gate,
        TimeEvent,
        // a line a test run asks the graph to draw with its results (at an X or a Y value)
        DisplayThresholdLine
    }

    /// <summary>
    /// A selectable region in the legend; aggregate regions hold averaged data rather than a single
    /// run.
    /// </summary>
    public interface IGraphResult
    {
        Guid Id { get; }
        bool IsSelected { get; set; }
        bool IsAggregateRegion { get; }

        /// <summary>
        /// Plugins can set this property to communicate & configure the Graph Ui what Channels series need to be displayed on the 
        /// graph once a region is selected.
        /// </summary>
        List<GraphDataSeries> GraphDataSeriesList { get; set; }
    }

    /// <summary>
    /// Regions should be split between NonAggregateRegions and AverageRegions, with both lists
    /// taken from Regions.
    /// </summary>
    public interface IGraphSession
    {
        /// <summary>
        /// Unique key which identifies a seesion in the graph
        /// </summary>
        String SessionKey { get; }

        /// <summary>
        /// Defines the width of the header in the legend items.
        /// If necessary and to accodomate a group of regions under this session, the width will be expanded
        /// </summary>
        double SuggestedHeaderWidth { get; }

        /// <summary>
        /// A collection of regions from a session that would usually be displayed immediately below a particular session name.
        /// </summary>
        ObservableCollection<IGraphResult> Regions { get; }

        /// <summary>
        /// A Short cut list of all regions which are not Aggregate regions.
        /// </summary>
        List<IGraphResult> NonAggregateRegions { get; }
        /// <summary>
        /// A shortcut list of all regions which are Aggregated regions.
        /// </summary>
        List<IGraphResult> AverageRegions { get; }
      

        /// <summary>
        /// Plugins can set this property to communicate & configure the Graph Ui what Channels series need to be displayed on the 
        /// graph once a region is selected.
        /// </summary>
        List<GraphDataSeries> GraphDataSeriesList { get; set; }
    }

  
}
