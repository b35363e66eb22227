using System.Collections.Generic;

namespace Melmevo.Comms.Serial
{
    /// <summary>
    /// What a port logs when a request fails: the request last sent and the lines its caller
    /// added about it.
    /// </summary>
    public partial class LogOnError
    {
        /// <summary>The name of the request last sent.</summary>
        public string TxCmd { get; set; }

        public List<string> ExtraInfo { get; } = new List<string>();
    }
}
