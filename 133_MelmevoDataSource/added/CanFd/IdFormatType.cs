namespace Melmevo.DataSource.CanFd
{
    /// <summary>
    /// Identifier and frame format of a CAN message.
    /// </summary>
    public enum IdFormatType
    {
        StandardCan,
        ExtendedCan,
        StandardCanFd,
        ExtendedCanFd
    }
}
