/*
 * Declares a check that flags one Sample as fit for dashboard display and for storing.
 */
using Melmevo.FileRoutines;

namespace VBOXTestSuite
{
    public interface ISampleFilter
    {
        /// <summary>
        /// Both flags are out parameters, so each implementation must assign them on every return
        /// path.
        /// </summary>
        void IsFit(Sample sample, out bool fitfordashboard, out bool fitForStoring);
    }
}
