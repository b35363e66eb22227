using System;
using Melmevo.VBOXTestSuite.PluginBase.Graph;

namespace Melmevo.VBOXTestSuite.PluginBase.Messages
{
    /// <summary>
    /// Message used when the data series related to the specified chart had its colour changed by the host application
    /// </summary>
    public class GraphDataSeriesColourChangedByHostApplicationMessage
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="GraphDataSeriesColourChangedByHostApplicationMessage"/> class.
        /// </summary>
        /// <param name="chartId">The chart identifier for the part of the UI that should use the specified <see cref="EventArgs"/></param>
        /// <param name="args">The <see cref="ColourChangedEventArgs"/> containing the session key id, and new colour value</param>
        public GraphDataSeriesColourChangedByHostApplicationMessage(Guid chartId, ColourChangedEventArgs args)
        {
            // Both values are fixed here and have private setters, so receivers cannot change
            // them. args is stored without a null check, so EventArgs is null if the sender passed
            // null.
            ChartId = chartId;
            EventArgs = args;
        }

        /// <summary>
        /// Gets the chart identifier for the part of the UI that should use the specified <see cref="EventArgs"/>
        /// </summary>
        /// <value>
        /// The chart identifier.
        /// </value>
        public Guid ChartId { get; private set; }

        /// <summary>
        /// Gets the <see cref="ColourChangedEventArgs"/> containing the session key id, and new colour value
        /// </summary>
        /// <value>
        /// The <see cref="EventArgs"/> for this message.
        /// </value>
        public ColourChangedEventArgs EventArgs { get; private set; }
    }
}
