using System.Collections.Generic;

namespace Melmevo.VBOXTestSuite.PluginBase.Graph
{
    /// <summary>
    /// Struct to store the graph section
    /// </summary>
    internal struct GraphSection
    {
        /// <summary>
        /// Gets or sets the xCentre.
        /// </summary>
        public double CentreXValue { get; set; }

        /// <summary>
        /// Gets or sets all channel values at this x centre position.
        /// </summary>
        public List<double> YValues { get; set; }
    }
}
