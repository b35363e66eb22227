namespace Melmevo.TestConditions.Mining
{
    /// <summary>
    /// Default front axle.
    /// </summary>
    /// <seealso cref="Melmevo.TestConditions.Mining.Axle" />
    public sealed class DefaultFrontAxle : Axle
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="DefaultFrontAxle"/> class.
        /// </summary>
        public DefaultFrontAxle() : base(50, 33.3, 2)
        {
        }
    }

    /// <summary>
    /// Default rear axle.
    /// </summary>
    /// <seealso cref="Melmevo.TestConditions.Mining.Axle" />
    public sealed class DefaultRearAxle : Axle
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="DefaultRearAxle"/> class.
        /// </summary>
        public DefaultRearAxle() : base(50, 66.7, 4)
        {
        }
    }
}
