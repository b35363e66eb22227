namespace Melmevo.VBox.Setup
{
    /// <summary>
    /// The side on which the IMU module is fixed.
    /// </summary>
    public enum ImuSide
    {
        /// <summary>
        /// The 'not set' value. Used when the side has not been set.
        /// This should only be used as initial value.
        /// </summary>
        NotSet = -1,

        /// <summary>
        /// The side A
        /// </summary>
        A,

        /// <summary>
        /// The side B
        /// </summary>
        B,

        /// <summary>
        /// The side C
        /// </summary>
        C,

        /// <summary>
        /// The side D
        /// </summary>
        D,

        /// <summary>
        /// The side E
        /// </summary>
        E,

        /// <summary>
        /// The side F
        /// </summary>
        F,

        // the module's names for the sides by the way they face (ImuSettings): the pairs on one axis side by side
        FacingUp = A,
        FacingDown = B,
        FacingForward = C,
        FacingRearward = D,
        FacingLeft = E,
        FacingRight = F,
    }
}
