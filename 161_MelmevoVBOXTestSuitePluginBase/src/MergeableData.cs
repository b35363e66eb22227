using System;
using System.Collections.Generic;
using Melmevo.FileRoutines;

namespace Melmevo.VBOXTestSuite.PluginBase
{
	/// <summary>
	/// Structure contain the file already loaded samples
	/// </summary>
	public class MergeableData : IDisposable
	{
		#region member variables

		/// <summary>
		/// A unique identifier generated in the constructor of this object.
		/// </summary>
		private Guid id;

		/// <summary>
		/// The StartTime of the Data stored in the samples.
		/// </summary>
		private double startTime;

		/// <summary>
		/// The SampleInfo object for the sample collection.
		/// </summary>
		private SampleInfo info;

		/// <summary>
		/// A collection of Samples.
		/// </summary>
		private IEnumerable<Sample> samples;

		/// <summary>
		/// The object that is to dispoed when the samples are no longer required to be read. For a file load
		/// this will be the reader object. For fetching the recorded data this will be null.
		/// </summary>
		private IDisposable objectToDispose;

		#endregion

		#region constructors

		/// <summary>
		/// Initializes a new instance of the <see cref="MergeableData" /> class.
		/// </summary>
		/// <param name="samples">The Samples</param>
		/// <param name="startTime">The StartTime of the Data</param>
		/// <param name="info">The Info about the samples</param>
		/// <param name="objectToDispose">The objectToDispose.</param>
		public MergeableData(IEnumerable<Sample> samples, double startTime, SampleInfo info, IDisposable objectToDispose)
		{
			this.id = Guid.NewGuid();
			this.startTime = startTime;
			this.info = info;
			this.samples = samples;
			this.objectToDispose = objectToDispose;

			// The enumerator is taken once here, so the samples are walked a single time per
			// instance. A null samples argument throws on this line.
			this.samplesEnumerator = this.samples.GetEnumerator();
		}
		#endregion

		#region member function

        /// <summary>
        /// This is set only when the enumerator runs out. For an empty collection it becomes true
        /// on the first MoveToNextSample, and CurrentSample stays null.
        /// </summary>
        private bool iterationComplete = false;

        private IEnumerator<Sample> samplesEnumerator;

        /// <summary>
        /// Both are null until the first MoveToNextSample, and again once iteration is complete.
        /// </summary>
        private Sample currentSample, previousSample;

        /// <summary>
        /// Progress the current sample
        /// </summary>
        public void MoveToNextSample()
        {
            if (samplesEnumerator.MoveNext())
            {
                // Shift before reading Current, so previous holds the sample from the last
                // successful step.
                previousSample = currentSample;
                currentSample = samplesEnumerator.Current;
            }
            else
            {
                // Clearing both marks the end for callers that check CurrentSample for null rather
                // than IterationComplete.
                currentSample = null;
                previousSample = null;
                iterationComplete = true;
                samplesEnumerator.Dispose();
            }
        }

        #endregion

        #region Properties

        public Sample CurrentSample
        {
            get
            {
                return currentSample;
            }
        }

        public Sample PreviousSample
        {
            get
            {
                // On the first sample there is no predecessor, so the current one is returned.
                // After one step both are the same sample, and after the end this is null.
                return previousSample ?? currentSample;
            }
        }

        /// <summary>
        /// Gets the unique Identifier for this collection. This is generated in the constructor.
        /// </summary>
        /// <value>
        /// The unique identification Number.
        /// </value>
        public Guid Id
        {
            get
            {
                return id;
            }
        }

        /// <summary>
        /// Gets the StartTime for the file. This Time is an Offset from 1/1/1970.
        /// </summary>
        /// <value>
        /// The StartTime.
        /// </value>
        public double StartTime
        {
            get 
            {
                return startTime;
            }
        }

        /// <summary>
        /// Gets the Sample information.
        /// </summary>
        /// <value>
        /// The information.
        /// </value>
        public SampleInfo Info
        {
            get
            {
                return info;
            }
        }

        /// <summary>
        /// Gets a value indicating whether we are finished iterating.
        /// </summary>
        /// <value>
        ///   <c>true</c> if [iteration complete]; otherwise, <c>false</c>.
        /// </value>
        public bool IterationComplete
        {
            get
            {
                return iterationComplete;
            }
        }
        #endregion

        #region IDisposable Implementation

        /// <summary>
        /// Disposes this instance.
        /// </summary>
        public void Dispose()
        {
            // This disposes only the source object, and the enumerator is disposed separately when
            // iteration ends.
            if (objectToDispose != null)
            {
                objectToDispose.Dispose();
            }
        }

        #endregion
    }
}
