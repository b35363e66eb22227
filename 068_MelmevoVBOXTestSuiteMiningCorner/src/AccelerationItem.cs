namespace Melmevo.VBOXTestSuite.MiningCornerAnalysis
{
    /// <summary>
    /// Class Object for Acceleration with the required properties
    /// </summary>
    public class AccelerationItem
    {
        /// <summary>
        /// Acceleration Key.
        /// </summary>
        public string Key { get; set; }

        /// <summary>
        /// Acceleration Level
        /// </summary>
        public double Acceleration { get; set; }

        /// <summary>
        /// Value of Acceleration
        /// </summary>
        public double Value { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="AccelerationItem"/> class
        /// </summary>
        /// <param name="key">Acceleration Key</param>
        /// <param name="acceleration">Acceleration Level</param>
        public AccelerationItem(string key, double acceleration)
        {
            Key = key;
            Acceleration = acceleration;
            // Value always starts at 0. Key and acceleration are stored as given, with no null or
            // range check.
            Value = 0;
        }
    }
}
