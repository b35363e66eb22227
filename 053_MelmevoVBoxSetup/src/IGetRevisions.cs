using System.Collections.Generic;

namespace Melmevo.VBox.Setup
{
    /// <summary>
    /// Returns revision lines that the caller joins into a single newline separated string.
    /// </summary>
    public interface IGetRevisions
    {
        /// <summary>
        /// Information about the revisions that are present.
        /// </summary>
        /// <returns>A list of strings, that is aggregated into a newline delimited string.</returns>
        List<string> GetRevisions();
    }
}
