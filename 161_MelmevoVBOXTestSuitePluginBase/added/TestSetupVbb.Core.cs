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
        /// Feeds the records of a VBB file session to a test setup: each record's file records
        /// (its VBB test data) go to the setup's VBB form, which processes the one at index at the
        /// file's log rate.
        /// </summary>
        public static void ProcessData(this ITestSetup setup, MelmevoDataFile.VbbFile vbbFile, MemoryMappedViewAccessor accessor, SessionBase session, List<SessionManager.GNSSGroupChannelsRecord> data, int index, double logRate)
        {
            setup.ProcessData(vbbFile, accessor, data.Select(c => c.VbbTestProcessingData.VbbTestSample).ToList(), index, logRate);
        }
    }
}
