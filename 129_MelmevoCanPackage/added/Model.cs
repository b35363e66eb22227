using System.Collections.Generic;

namespace Melmevo.CanPackage
{
    /// <summary>
    /// A vehicle model of the package with its signals and pictures.
    /// </summary>
    public class Model
    {
        public string Name { get; set; }

        public List<Signal> Signals { get; set; } = new List<Signal>();

        /// <summary>Gets or sets the picture file names; ImageURLs holds the link of each at the same index.</summary>
        public List<string> Images { get; set; } = new List<string>();

        public List<string> ImageURLs { get; set; } = new List<string>();

        /// <summary>How the unit is connected to the vehicle for this model (shown with its images).</summary>
        public string ConnectionDetails { get; set; }
    }
}
