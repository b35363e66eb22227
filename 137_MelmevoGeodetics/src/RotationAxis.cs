namespace Melmevo.Geodetics
{
    /// <summary>
    /// Rotation axis definition.
    /// </summary>
    public enum RotationAxis
    {
        /// <summary>
        /// X axis
        /// </summary>
        X,
        /// <summary>
        /// Y axis
        /// </summary>
        Y,
        /// <summary>
        ///  Z axis
        /// </summary>
        Z
    }
}
