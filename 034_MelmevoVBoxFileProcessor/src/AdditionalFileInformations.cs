namespace Melmevo.VBoxFileProcessor
{
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// List of <see cref="AdditionalFileInformation"/>
    /// </summary>
    public class AdditionalFileInformations : List<AdditionalFileInformation>, ICloneable
    {
        /// <summary>
        /// Clone the list.
        /// </summary>
        /// <returns>A new instance with the same settings populated.</returns>
        public object Clone()
        {
            var retValue = new AdditionalFileInformations();
            foreach (AdditionalFileInformation file in this)
            {
                // Each item is copied, so editing an item through either list leaves the other
                // unchanged.
                retValue.Add(new AdditionalFileInformation() { FileName = file.FileName, SourcePluginID = file.SourcePluginID });
            }

            return retValue;
        }
    }
}
