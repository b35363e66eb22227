using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO.MemoryMappedFiles;
using System.Linq;
using Melmevo.FileRoutines;
using Melmevo.SessionManager;
using Melmevo.TestConditions;

namespace Melmevo.VBOXTestSuite.PluginBase
{
    public static partial class Extensions
    {
        /// <summary>
        /// Feeds the records of a file session to a test setup: the records (read from the file's
        /// view) become samples as those of an in-memory session do, and the setup processes the
        /// one at index at the file's log rate.
        /// </summary>
        public static void ProcessData(this ITestSetup setup, MelmevoDataFile.VbbFile vbbFile, MemoryMappedViewAccessor accessor, SessionBase session, List<SessionManager.GNSSGroupChannelsRecord> data, int index, double logRate)
        {
            var samples = new Collection<Sample>(data.Select(c => c.ToSample(session)).ToList());
            setup.ProcessData(session.Type, session.GpsLatency ?? 0, samples, logRate, index);
        }
    }
}
