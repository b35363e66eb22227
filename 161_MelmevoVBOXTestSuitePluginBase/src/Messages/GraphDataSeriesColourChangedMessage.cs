using Melmevo.VBOXTestSuite.PluginBase.Graph;

namespace Melmevo.VBOXTestSuite.PluginBase.Messages
{
    /// <summary>
    /// A message sent when the user changes the colour of a <see cref="GraphDataSeries"/> on a graph in this plugin
    /// </summary>
    /// <seealso cref="System.Object" />
    public class GraphDataSeriesColourChangedMessage
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="GraphDataSeriesColourChangedMessage"/> class.
        /// </summary>
        /// <param name="series">The series.</param>
        public GraphDataSeriesColourChangedMessage(GraphDataSeries series)
        {
            // The series is stored as given, without a null check, and cannot be replaced later
            // because its setter is private.
            Series = series;
        }

        /// <summary>
        /// Gets the series.
        /// </summary>
        /// <value>
        /// The series.
        /// </value>
        public GraphDataSeries Series { get; private set; }
    }
}
