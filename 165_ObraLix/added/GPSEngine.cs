namespace ObraLix
{
    /// <summary>
    /// The GPS engine written into a unit's identity.
    /// </summary>
    internal enum GPSEngine
    {
        SX2
    }
}
