namespace Melmevo.Core
{
    /// <summary>
    /// A heading in degrees from north, clockwise, 0 to 360; a file's first heading is kept with
    /// its details.
    /// </summary>
    public partial struct Heading
    {
        public Heading(double degrees)
        {
            this.Degrees = degrees;
        }

        public double Degrees { get; }

        public override string ToString() => this.Degrees.ToString(System.Globalization.CultureInfo.CurrentCulture);
    }
}
