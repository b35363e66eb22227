using System;
using System.Collections.Generic;

namespace Melmevo.VBOXTestSuite.PluginBase.Graph.Measurement
{
    /// <summary>
    /// Statistics are preformatted strings for one channel over the measured span.
    /// </summary>
    public interface IMeasurementItem
    {
        // Caption
        String ChannelNameWithUnits { get; }
        String Minimum { get; }
        String Maximum { get; }
        String Average { get; }
        String Difference { get; }
        String EndValue { get; }
        String StartValue { get; }

        /// <summary>
        /// Informs the item which statistic column the user picked for this channel.
        /// </summary>
        void ChannelSelected(MeasureToolColumn column);
    }

    /// <summary>
    /// One row set in the measure tool, taken from either a whole session or a single region.
    /// </summary>
    public interface IMeasurementSeries
    {
        String Caption { get; }

        System.Windows.Media.Brush Color { get; }


        /// <summary>
        /// When IsSessionSeries is true, the SeriesKey will be the session KEY.
        /// When IsSessionSeries is False, the SeriesKey will a Region Id.
        /// </summary>
        String SeriesKey { get; }

        /// <summary>
        /// Decides whether SeriesKey holds a session key or a region id.
        /// </summary>
        bool IsSesssionSeries { get; }


        /// <summary>
        /// The Session key
        /// </summary>
        String SessionKey { get; }

        String SessionTitle { get; }


        /// <summary>
        /// The flags mark whether the first or last point was interpolated at the cursor rather
        /// than sampled.
        /// </summary>
        void Add(ChannelInfo channel, List<GraphDataPoint> pts, Boolean startpointInterpolated, Boolean endpointinterpolated);

        void RequestUpdateCursorToPosition(double newPosition);


        List<IMeasurementItem> Items { get; }
    }
}
