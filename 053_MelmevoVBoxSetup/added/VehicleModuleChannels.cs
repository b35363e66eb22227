namespace Melmevo.VBox.Setup
{
    /// <summary>
    /// Channel indices of the unit's vehicle module (record <c>vehModule</c>) that the output
    /// settings convert between units: the standard channel numbers (StandardVBoxChannels), with
    /// brake distance and distance at 10 and 11 as SpeedSensorModule offers them.
    /// </summary>
    public enum vehChan : byte
    {
        Speed = 4,
        Acceleration1 = 8,
        Acceleration2 = 9,
        BrakingDistance = 10,
        Distance1 = 11,
    }
}
