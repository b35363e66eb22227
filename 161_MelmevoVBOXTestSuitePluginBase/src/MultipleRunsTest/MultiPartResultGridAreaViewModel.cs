/*
 * Grid area view model for multi-part tests. Process picks one sample from the buffer, runs the
 * part-typed test setup on it, and hands that sample back. Loading a session raises change notices
 * for the results view and the down-sampled message.
 */
using System.Collections.ObjectModel;
using Melmevo.FileRoutines;

namespace Melmevo.VBOXTestSuite.PluginBase.MultipleRunsTest
{
    public class MultiPartResultGridAreaViewModel<TestRunResultClass, TestPartResultClass, TestRunLineResultClass> : ResultGridAreaViewModel<TestRunResultClass, TestRunLineResultClass>
        where TestRunResultClass : TestRunResultBase
        where TestPartResultClass : TestPartResultBase
        where TestRunLineResultClass : TestRunLineResultBase
    {
        public MultiPartResultGridAreaViewModel(MultiPartMultipleRunsTestViewModel<TestRunResultClass, TestPartResultClass, TestRunLineResultClass> parent, PluginLevelSessionInfo session)
            : base(parent, session)
        {
        }

        internal override void Process(Collection<Sample> bufferedSamples, out Sample sampleProcessed, int overrideIndex = -1, bool lastSampleInSession = false)
        {
            sampleProcessed = null;

            // For a loaded session or an unused test, nothing is processed and sampleProcessed
            // stays null.
            if (this.SessionLoaded || !this.TestUsed)
            {
                return;
            }

            // With no override, index 5 is used, or the last index when five or fewer samples are
            // buffered. For example, 3 samples give index 2 and 10 samples give index 5. An empty
            // buffer gives -1.
            int sampleIndexToProcess = overrideIndex == -1 ? (bufferedSamples.Count <= 5 ? bufferedSamples.Count - 1 : 5) : overrideIndex;

            this.TestSetupProcess<TestPartResultClass>(bufferedSamples, sampleIndexToProcess, lastSampleInSession);

            sampleProcessed = bufferedSamples[sampleIndexToProcess];
        }

        /// <summary>
        /// Raises notices for just these two bindings, so bound views re-read the results and the
        /// message.
        /// </summary>
        protected override void OnSessionLoaded()
        {
            this.OnPropertyChanged(nameof(this.ResultsView));
            this.OnPropertyChanged(nameof(this.DownSampledMessage));
        }
    }
}
