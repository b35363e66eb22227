using Melmevo.DataSource;
using System.Collections.Generic;
using System.Linq;

namespace Melmevo.FileRoutines
{
    /// <summary>
    /// Holds a list of calculated channels for each sample.
    /// </summary>
    public class CalculatedChannels
    {
        #region Variables
        /// <summary>
        /// Channels list
        /// </summary>
        public List<MelmevoChannel> Channels = new List<MelmevoChannel>();
        #endregion
    }

    /// <summary>
    /// Holds a list of CAN channels for each sample.
    /// </summary>
    public class CanChannels
    {
        #region Properties
        /// <summary>
        /// Channels list
        /// </summary>
        public List<MelmevoChannel> Channels = new List<MelmevoChannel>();
        #endregion
    }

    /// <summary>
    /// Holds a list of standard channels for each sample. 
    /// Standard channel historically comes straight from the VBox, e.g. Speed, Lateral Accel.
    /// </summary>
    public class StandardChannels
    {
        #region Variables
        /// <summary>
        /// Channels list
        /// </summary>
        public List<MelmevoChannel> Channels = new List<MelmevoChannel>();
        #endregion
    }

}
