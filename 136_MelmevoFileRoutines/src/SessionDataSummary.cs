namespace Melmevo.FileRoutines
{
    using System;

    /// <summary>
    /// Summary of the session data.
    /// </summary>
    public struct SessionDataSummary
    {
        /// <summary>
        /// Name.
        /// </summary>
        public readonly string Name;
        /// <summary>
        /// Driver.
        /// </summary>
        public readonly string Driver;
        /// <summary>
        /// Notes.
        /// </summary>
        public readonly string Notes;
        /// <summary>
        /// Fastest lap.
        /// </summary>
        public readonly string FastestLap;
        /// <summary>
        /// Lap count.
        /// </summary>
        public readonly int LapCount;
        /// <summary>
        /// Vehicle.
        /// </summary>
        public readonly string Vehicle;

        /// <summary>
        /// Initializes a new instance of the <see cref="SessionDataSummary"/> struct.
        /// </summary>
        /// <param name="lapCount">Lap count.</param>
        /// <param name="fastestLap">Fastest lap.</param>
        /// <param name="name">Name.</param>
        /// <param name="driver">Driver.</param>
        /// <param name="vehicle">Vehicle.</param>
        /// <param name="notes">notes.</param>
        public SessionDataSummary(int lapCount, string fastestLap, string name, string driver, string vehicle, string notes)
        {
            this.LapCount = lapCount;
            this.FastestLap = fastestLap;
            this.Name = name;
            this.Driver = driver;
            this.Vehicle = vehicle;
            this.Notes = notes;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="SessionDataSummary"/> struct.
        /// </summary>
        /// <param name="lapCount">Lap count.</param>
        public SessionDataSummary(int lapCount)
        {
            // Only zero is accepted, so this overload yields an empty summary with every text
            // field set to the empty string rather than null.
            if (lapCount != 0)
            {
                throw new ArgumentOutOfRangeException(nameof(lapCount), "lapCount must equal 0");
            }

            this.LapCount = lapCount;
            this.FastestLap = string.Empty;
            this.Name = string.Empty;
            this.Driver = string.Empty;
            this.Vehicle = string.Empty;
            this.Notes = string.Empty;
        }
    }
}
