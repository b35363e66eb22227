namespace Melmevo.SatGen.Core
{
    /// <summary>
    /// Represents the parameters for configuring the output of a KML file.
    /// </summary>
    /// <remarks>This class encapsulates various options related to the generation of KML file output.</remarks>
    public class KMLFileOutputParameters : OutputParameters
    {
        /// <summary>
        /// Initialises a new instance of the <see cref="KMLFileOutputParameters"/> for the specified
        /// <paramref name="scenario"/>.
        /// </summary>
        /// <param name="scenario">The <see cref="Scenario"/> instance with which this instance will be associated.</param>
        public KMLFileOutputParameters(Scenario scenario)
            : base(scenario)
        { }

        /// <summary>
        /// Initialises a new instance of the <see cref="KMLFileOutputParameters"/> class which will be a
        /// clone of the passed <paramref name="copy"/> object.
        /// </summary>
        /// <param name="copy">The instance of <see cref="KMLFileOutputParameters"/> to be copied.</param>
        public KMLFileOutputParameters(KMLFileOutputParameters copy)
            : base(copy)
        { }
    }
}
