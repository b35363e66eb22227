namespace Melmevo.DataSource
{
    /// <summary>
    /// One sample of the standard channels a VBOX sends over serial.
    /// </summary>
    public class VBoxData
    {
        /// <summary>
        /// A copy that later changes to this sample don't reach.
        /// </summary>
        public VBoxData Clone() => (VBoxData)MemberwiseClone();
    }
}
