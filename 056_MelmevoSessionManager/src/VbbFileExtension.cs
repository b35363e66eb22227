using System.Collections.Generic;
using System.Linq;
using Melmevo.FileRoutines.MelmevoDataFile;

namespace Melmevo.SessionManager
{
    /// <summary>
    /// Extension methods for <see cref="VbbFile"/>
    /// </summary>
    public static class VbbFileExtension
    {
        #region Fields

        /// <summary>
        /// List of VCI2 can hub ids.
        /// </summary>
        public static List<byte> CanHubVCI2Ids = new List<byte> { 0x51, 0x52 };

        #endregion Fields

        #region Methods
        /// <summary>
        /// Determines whether the vbbfile has any known can hub ids
        /// </summary>
        /// <param name="vbbfile">vbbfile</param>
        internal static bool HasCanHub(this VbbFile vbbfile)
        {
            // True if any channel group id equals one of the listed hub ids. An empty group list
            // gives false. Because the id list is a public mutable field, changes to it alter this
            // check at run time.
            return CanHubVCI2Ids.Any(d => vbbfile.ChannelGroups.Any(c => c.Id == d));
        }

        #endregion Methods
    }
}
