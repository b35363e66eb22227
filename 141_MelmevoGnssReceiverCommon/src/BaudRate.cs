namespace Melmevo.Gnss.Receiver.Common
{
    /// <summary>
    /// Each member's value is the baud rate itself, so casting to int gives the serial port speed
    /// directly.
    /// </summary>
    public enum BaudRate
    {
        /// <summary>
        /// 115,200 baud
        /// </summary>
        b115200 = 115200,
        /// <summary>
        /// 230,400 baud
        /// </summary>
        b230400 = 230400,
        /// <summary>
        /// 460,800 baud
        /// </summary>
        b460800 = 460800,
        /// <summary>
        /// 921,600 baud
        /// </summary>
        b921600 = 921600,
    }
}
