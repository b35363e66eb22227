/*
 * Exposes the current file name and audio tags as label-time pairs.
 */
using System.Collections.Generic;

namespace Melmevo.SessionManager
{
    public interface IFileSession
    {
        string CurrentFileName { get; }

        List<(string tagLabel, double tagTime)> AudioTags { get; }

    }
}
