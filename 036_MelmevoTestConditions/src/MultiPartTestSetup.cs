using Melmevo.DataSource;
using Melmevo.FileRoutines;
using Melmevo.Utilities;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Runtime.CompilerServices;

namespace Melmevo.TestConditions
{
	public abstract partial class MultiPartTestSetup : BasePropertyChanged, ITestSetup, IMultiPart
	{
		#region Public instance properties
		/// <summary>
		///     Store the optional ID number
		///     defined in the Performance Box Test Specification
		///     document.
		/// </summary>
		public string Id { get; set; }

		/// <summary>
		///     Mark the test as a supplementary test.
		///     Some supplementary tests only apply in certain situations in the regulations.
		///     In those cases, they will be marked as non-compulsory tests and will not be generated in test specifications
		///     unless compulsory tests are ALSO required.
		/// </summary>
		public bool SupplementaryTest { get; set; }

		/// <summary>
		///     Mark the test as a validation region.
		/// </summary>
		public bool ValidationRegion { get; set; }

		/// <summary>
		///     Returns an integer representing the current part of the test.
		///     For instance, if the part started by the start condition is the second test, this will return 1.
		/// </summary>
		public int CurrentPart
		{
			get => currentPart;
			private set => SetProperty(ref currentPart, value);
		}

		/// <summary>
		///     Returns the result of the validation region and the true test
		/// </summary>
		public MultiPartTestResult CurrentResult
		{
			get => currentResult;
			private set => SetProperty(ref currentResult, value);
		}

		/// <summary>
		///     Returns a list of all the channels that this test needs to work.
		/// </summary>
		public ReadOnlyCollection<MelmevoChannelResult> RequiredChannels
		{
			get { return requiredChannels; }
			private set { requiredChannels = value; }
		}

		/// <summary>
		///     Returns a list of all the potential results of this test.
		/// </summary>
		public ObservableCollection<MultiPartTestResult> Results
		{
			get => results;
			private set => SetProperty(ref results, value);
		}

		private bool ValidationFailed { get; set; } = false;

		/// <summary>
		///     Returns the combined status of the calibration and the true test.
		/// </summary>
		public TestStatus Status
		{
			get => status;
			private set => SetProperty(ref status, value);
		}
		#endregion

		#region Public instance methods
		/// <summary>
		///     Processes a number of VBO samples ready to run the test using them.
		///     This function basically checks to see if anything points at the previous sample
		///     actually being the start of the test, based usually around a radius search (i.e. is that 10 metres
		///     away from the finish validation).
		///     Once determined, it will then run the test using result of the tests.
		///     Until the first sample of both tests have been determined, no more samples can be passed to the backend
		///     processing,
		///     because it then passes through the samples it needs properly.
		/// </summary>
		/// <param name="data">A collection of Sample objects which represent one row of data each</param>
		/// <param name="sampleRateHz">The sample rate the VBO is in, in Hz.</param>
		/// <param name="index">The index of the VBO file that the samples are from.</param>
		public void ProcessData(VBoxType vboxType, double gpsLatency, Collection<Sample> data, double sampleRateHz, int index)
			=> ProcessData(index, (part, at) => part.ProcessData(vboxType, gpsLatency, data, sampleRateHz, at));

		private void ProcessData(int index, Action<TestSetup, int> processPart)
		{
			// Set the current part of the test we're validating
			var oldNum = 0;

			// When the start of the test has been detected
			var proceedWithTest = false;

			// Proceed with validation of the pre-start condition, before we do the testing.
			if ((status & TestStatus.Calibrated) != TestStatus.Calibrated)
			{
				// We're running the validation region
				CurrentPart = 0;

				// Results only grows, so the count taken before processing marks where any result
				// from this batch lands. Only the entry at oldNum is read, so a batch that adds
				// several results leaves the later ones unread.
				oldNum = theTests[0].Results.Count;
				processPart(theTests[0], index);

				// If it has had new results added to it
				if (oldNum != theTests[0].Results.Count)
				{
					// If it has been reset
					if (theTests[0].Results[oldNum].TestWasReset)
					{
						UpdateResults(theTests[0].Results[oldNum], null);

						// Clear the underlying test results
						CurrentResult.Results.Clear();
						// A reset calibration run must not leave a stale failure, since SetStatus
						// treats ValidationFailed as sticky until it is cleared here or after a
						// completed test.
						ValidationFailed = false; // clear the validation failure as the test was reset, so this doesn't count
					}
					else // A result has been determined.
					{
						// Marshal our results into a single composite testing object
						var finalResult = new TestResult(theTests[0].Results[oldNum]);
						CurrentResult.Results.Add(finalResult);

						// Set the status so we know when to start process the real test
						Status = SetStatus();

						// The calibration run has finished
						// We need to ensure the test will run next time through for the first sample. 
						// This is done by passing the sample 1 index lower. This will detect the start of the pre-start because the dictionary is reset.
						if (index > 0)
						{
							// Replaying the true test one sample earlier lets it detect its
							// pre-start on the sample that ended calibration. At index 0 there is
							// no earlier sample, so this step is skipped.
							processPart(theTests[1], index - 1);
						}
						proceedWithTest = true;
					}
				}
			}
			else // We're already calibrated
			{
				proceedWithTest = true;
			}

			// if the calibration has run and finished
			if (proceedWithTest)
			{
				CurrentPart = 1; // we're now in the second, true test part.
				oldNum = theTests[1].Results.Count;
				processPart(theTests[1], index);

				// If it has had new results added to it
				if (oldNum != theTests[1].Results.Count)
				{
					// CurrentResult.Results[0] is the calibration result added on an earlier pass,
					// so it must exist before the true test can produce a result. Clearing
					// afterwards forces a new calibration run, because SetStatus then drops
					// Calibrated.
					UpdateResults(CurrentResult.Results[0], theTests[1].Results[oldNum]);

					// Clear the underlying test results
					CurrentResult.Results.Clear();
					ValidationFailed = false; // clear the validation failure ready for the next run
				}
			}
			// Recomputed on every pass, because the sub-tests' status flags can change even when
			// no new result was added.
			Status = SetStatus();
		}
		#endregion

		#region Protected and internal instance methods
		/// <summary>
		/// theTests must hold at least two entries: index 0 is the calibration or validation run
		/// and index 1 is the true test. The list is copied, so later changes to the caller's list
		/// are not seen here.
		/// </summary>
		protected internal void Initialize(List<TestSetup> tests)
		{
			CurrentPart = 0;
			theTests = new List<TestSetup>(tests);
		}
		#endregion

		#region Protected instance methods

		protected void SetProperty<T>(ref T property, T value, [CallerMemberName] string propertyName = null)
		{
			// Calls Equals on value, so a null value throws NullReferenceException instead of
			// being assigned. A value equal to the current one raises no PropertyChanged.
			if (!value.Equals(property))
			{
				property = value;
				RaisePropertyChanged(propertyName);
			}
		}
		#endregion

		#region Private instance methods
		private TestStatus SetStatus()
		{
			var finalStatus = TestStatus.None;

			// ValidationFailed is set whenever the calibration reports a failure, and it stays set
			// across passes.
			if (ValidationFailed || (theTests[0].Status & TestStatus.ValidationFailed) == TestStatus.ValidationFailed)
			{
				// This latches the flag, so a failure seen once in the calibration stays in the
				// combined status even if theTests[0] later stops reporting it.
				ValidationFailed = true;
				finalStatus |= TestStatus.ValidationFailed;
			}

			if ((theTests[0].Status & TestStatus.StartConditionMet) == TestStatus.StartConditionMet)
			{
				finalStatus |= TestStatus.CalibrationStarted;
				finalStatus |= TestStatus.PerformingCalibration;
			}

			// Calibrated depends only on a stored calibration result. It is never taken from
			// theTests[0].Status, so clearing CurrentResult.Results is what returns the test to
			// part 0.
			if ((CurrentResult.Results.Count > 0) && (CurrentResult.Results[0] != null))
			{
				finalStatus |= TestStatus.Calibrated;
				finalStatus |= TestStatus.PreStartConditionMet;

				// To detect if the pre-start condition is met, we need to make sure the second test is detecting a start (just that the condition is met, as opposed to the whole test being met fully)
				if ((theTests[1].Status & TestStatus.StartConditionMet) == TestStatus.StartConditionMet)
				{
					finalStatus |= TestStatus.StartConditionMet;
				}
			}
			return finalStatus;
		}

		private void UpdateResults(TestResult validationRun, TestResult testRun)
		{
			var newResult = new MultiPartTestResult();

			if (validationRun.TestWasReset)
			{
				newResult.TestWasReset = true;
			}

			if ((validationRun.ValidationErrors != null) && (validationRun.ValidationErrors.Count > 0))
			{
				var list = new List<ValidationResult>();

				foreach (var result in validationRun.ValidationErrors)
				{
					list.Add(result);
				}
				newResult.ValidationErrors = new ReadOnlyCollection<ValidationResult>(list);
			}

			// The calibration result is wrapped in a new TestResult, while testRun is added as it
			// is. Results[0] is always the calibration run and Results[1], when present, the true
			// test.
			newResult.Results.Add(new TestResult(validationRun));

			if (testRun != null)
			{
				if (testRun.TestWasReset)
				{
					newResult.TestWasReset = true;
				}

				newResult.Results.Add(testRun);

				// The start, end, time and distance come only from the true test. When testRun is
				// null, as on a reset calibration, these keep the defaults of a new
				// MultiPartTestResult.
				newResult.StartOfTest = testRun.StartOfTest;
				newResult.EndOfTest = testRun.EndOfTest;
				newResult.StartTime = testRun.StartTime;
				newResult.EndTime = testRun.EndTime;
				newResult.DistanceTravelled = testRun.DistanceTravelled;

				// Test time is the true test's end minus its start and excludes calibration. For
				// example, a StartTime of 12.5 and an EndTime of 20.0 give 7.5.
				newResult.TestTime = (TimeSeconds)((double)newResult.EndTime - (double)newResult.StartTime);
			}
			Results.Add(newResult);
		}
		#endregion

		#region Private instance fields
		private int currentPart = 0;
		private MultiPartTestResult currentResult = new MultiPartTestResult();
		private ObservableCollection<MultiPartTestResult> results = new ObservableCollection<MultiPartTestResult>();
		private TestStatus status = TestStatus.None;
		#endregion

		#region Private fields
		private ReadOnlyCollection<MelmevoChannelResult> requiredChannels;
		private List<TestSetup> theTests;
		#endregion
	}
}
