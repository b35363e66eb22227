namespace Melmevo.Libraries.Adas
{
    /// <summary>
    /// A fixed target point (e.g. a marked post) that a vehicle's separation is measured to.
    /// </summary>
    public partial class StaticPoint
    {
        public StaticPoint(string name)
        {
            Name = name;
        }

        public string Name { get; set; }

        /// <summary>Latitude in degrees.</summary>
        public double Latitude { get; set; }

        /// <summary>Longitude in degrees.</summary>
        public double Longitude { get; set; }

        /// <summary>Height in metres.</summary>
        public double Height { get; set; }
    }
}
