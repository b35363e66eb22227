using Melmevo.DataSource;

namespace Melmevo.VBOXTestSuite.PluginBase
{
    /// <summary>
    /// A structure to contain a two time object and two distance objects to represent a region part
    /// </summary>
    public class RegionPart
    {
        /// <summary>
        /// A region part is fixed at construction and exposes only getters.
        /// </summary>
        private TimeSeconds startUtcTime;
        private TimeSeconds endUtcTime;
        /// <summary>
        /// The distance bounds are stored next to the time bounds, so the same region can be
        /// matched by time or by distance.
        /// </summary>
        private DistanceMetres startDistance;
        private DistanceMetres endDistance;

        /// <summary>
        /// Initializes a new instance of the <see cref="RegionPart"/> class.
        /// </summary>
        /// <param name="startUtcTime">The utc time that the region starts</param>
        /// <param name="endUtcTime">The utc time that the region ends</param>
        /// <param name="startDistance">The distance that the region starts</param>
        /// <param name="endDistance">The distance that the region ends</param>
        public RegionPart(TimeSeconds startUtcTime, TimeSeconds endUtcTime, DistanceMetres startDistance, DistanceMetres endDistance)
        {
            // The constructor does not check that start comes before end for either time or
            // distance. Callers that need ordered bounds must make sure of it.
            this.startUtcTime = startUtcTime;
            this.endUtcTime = endUtcTime;
            this.startDistance = startDistance;
            this.endDistance = endDistance;
        }

        /// <summary>
        /// Gets the start utc time.
        /// </summary>
        public TimeSeconds StartUtcTime
        {
            get
            {
                return this.startUtcTime;
            }
        }

        /// <summary>
        /// Gets the end utc time.
        /// </summary>
        public TimeSeconds EndUtcTime
        {
            get
            {
                return this.endUtcTime;
            }
        }

        /// <summary>
        /// Gets the start distance.
        /// </summary>
        public DistanceMetres StartDistance
        {
            get
            {
                return this.startDistance;
            }
        }

        /// <summary>
        /// Gets the end distance.
        /// </summary>
        public DistanceMetres EndDistance
        {
            get
            {
                return this.endDistance;
            }
        }
    }
}
