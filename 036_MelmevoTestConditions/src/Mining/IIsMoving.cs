namespace Melmevo.TestConditions.Mining
{
    /// <summary>
    /// An inteface to determin if the vehicle is moving.
    /// </summary>
    public interface IIsMoving
    {
        /// <summary>
        /// Gets or sets the minimum speed the moving vehicle is considered 'moving'.
        /// </summary>
        double MinimumSpeedKmh { get; set; }

        /// <summary>
        /// Compare the activity speed and the minimum activity speed to determine if the vehicle is active.
        /// </summary>
        /// <param name="speedKmh">The current speed in km/h.</param>
        /// <returns>True if the vehicle is active or false.</returns>
        bool IsMoving(double speedKmh);
    }
}
