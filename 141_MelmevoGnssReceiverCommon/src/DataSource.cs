namespace Melmevo.Gnss.Receiver.Common
{    
    /// <summary>
    /// File is 0 and GnssReceiver is 1, so a default DataSource means File.
    /// </summary>
    public enum DataSource
    {
        /// <summary>
        /// Log file to replay data
        /// </summary>
	    File, 
        /// <summary>
        /// GNSS receiver
        /// </summary>
	    GnssReceiver
    }
}
