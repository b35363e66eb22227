using Melmevo.DataSource;
using Melmevo.TestConditions;
using Melmevo.Utilities;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Melmevo.TestConditions
{
    /// <summary>
    /// A result of a Melmevo Test.
    /// </summary>
    public class TestResult : BasePropertyChanged, ITestResult
    {
        #region Constructors

        /// <summary>
        /// Default Constructor.
        /// </summary>
        /// <param name="startLine">The start line details.</param>
        /// <param name="endLine">The end line details.</param>
        /// <param name="lineResults">The results of channels between test lines.</param>
        /// <param name="status">The status of the test.</param>
        /// <exception cref="System.ArgumentNullException">
        /// Thrown if <paramref name="startLine"/> or <paramref name="endLine"/> are null.
        /// </exception>
        public TestResult(LineResult startLine, LineResult endLine, IList<LineResult> lineResults, TestStatus status)
            : this(startLine, endLine, lineResults, status, null, null, true)
        {
        }

        /// <summary>
        /// Default Constructor.
        /// </summary>
        /// <param name="startLine">The start line details.</param>
        /// <param name="endLine">The end line details.</param>
        /// <param name="lineResults">The results of channels between test lines.</param>
        /// <param name="status">The status of the test.</param>
        /// <param name="validationErrors">Errors from pre and post validation.</param>
        /// <exception cref="System.ArgumentNullException">
        /// Thrown if <paramref name="startLine"/> or <paramref name="endLine"/> are null.
        /// </exception>
        public TestResult(LineResult startLine, LineResult endLine, IList<LineResult> lineResults, TestStatus status, Collection<ValidationResult> validationErrors)
            : this(startLine, endLine, lineResults, status, validationErrors, null, true)
        {
        }

        /// <summary>
        /// Default Constructor.
        /// </summary>
        /// <param name="startLine">The start line details.</param>
        /// <param name="endLine">The end line details.</param>
        /// <param name="lineResults">The results of channels between test lines.</param>
        /// <param name="status">The status of the test.</param>
        /// <param name="mfdd">The data about the Mfdd state at the end of a MelmevoTest.</param>
        /// <exception cref="System.ArgumentNullException">
        /// Thrown if <paramref name="startLine"/> or <paramref name="endLine"/> are null.
        /// </exception>
        public TestResult(LineResult startLine, LineResult endLine, IList<LineResult> lineResults, TestStatus status, Mfdd mfdd)
            : this(startLine, endLine, lineResults, status, null, mfdd, true)
        {
        }

        /// <summary>
        /// Default Constructor.
        /// </summary>
        /// <param name="startLine">The start line details.</param>
        /// <param name="endLine">The end line details.</param>
        /// <param name="lineResults">The results of channels between test lines.</param>
        /// <param name="status">The status of the test.</param>
        /// <param name="validationErrors">Errors from pre and post validation.</param>
        /// <param name="mfdd">The data about the Mfdd state at the end of a MelmevoTest.</param>
        /// <exception cref="System.ArgumentNullException">
        /// Thrown if <paramref name="startLine"/> or <paramref name="endLine"/> are null.
        /// </exception>
        public TestResult(LineResult startLine, LineResult endLine, IList<LineResult> lineResults, TestStatus status, Collection<ValidationResult> validationErrors, Mfdd mfdd)
            : this(startLine, endLine, lineResults, status, validationErrors, mfdd, true)
        {
        }

        /// <summary>
        /// Defaults to true, so a result takes part in calculations unless cleared.
        /// </summary>
        private bool use = true;
        /// <summary>
        /// Default Constructor.
        /// </summary>
        /// <param name="startLine">The start line details.</param>
        /// <param name="endLine">The end line details.</param>
        /// <param name="lineResults">The results of channels between test lines.</param>
        /// <param name="status">The status of the test.</param>
        /// <param name="validationErrors">Errors from pre and post validation.</param>
        /// <param name="mfdd">The data about the Mfdd state at the end of a MelmevoTest.</param>
        /// <param name="use">A value indicating whether to use this TestResult in any calculations.</param>
        /// <exception cref="System.ArgumentNullException">
        /// Thrown if <paramref name="startLine"/> or <paramref name="endLine"/> are null.
        /// </exception>
        internal TestResult(LineResult startLine, LineResult endLine, IList<LineResult> lineResults, TestStatus status, Collection<ValidationResult> validationErrors, Mfdd mfdd, bool use)
        {
            // Every public constructor passes true, so only internal callers can create a result
            // that is excluded from calculations.
            this.use = use;

            // Rebuilds the start line from its own time, distance and speed, each minus its
            // between-lines amount. A null RequiredChannels becomes an empty collection.
            StartOfTest = new LineResult(
                startLine.UtcTimeIncludingDayCount,
                startLine.UtcTimeIncludingDayCount - startLine.TimeBetweenTestLines,
                startLine.UtcTimeIncludingDayCount,
                startLine.DistanceTravelled,
                startLine.DistanceTravelled - startLine.DistanceBetweenLines,
                startLine.SpeedKmh,
                startLine.SpeedKmh - startLine.SpeedKmhBetweenLines,
                startLine.Description,
                startLine.RequiredChannels == null ? new Collection<MelmevoChannelResult>() : new Collection<MelmevoChannelResult>(startLine.RequiredChannels),
                0);
            // Both line results take the start line's time as their third argument.
            EndOfTest = new LineResult(
                endLine.UtcTimeIncludingDayCount,
                endLine.UtcTimeIncludingDayCount - endLine.TimeBetweenTestLines,
                startLine.UtcTimeIncludingDayCount,
                endLine.DistanceTravelled,
                endLine.DistanceTravelled - endLine.DistanceBetweenLines,
                endLine.SpeedKmh,
                endLine.SpeedKmh - endLine.SpeedKmhBetweenLines,
                endLine.Description,
                endLine.RequiredChannels == null ? new Collection<MelmevoChannelResult>() : new Collection<MelmevoChannelResult>(endLine.RequiredChannels),
                0);
            // A null list becomes an empty one. A ReadOnlyCollection wraps the given list without
            // copying it, so later changes to the caller's list show through here.
            LineResults = lineResults == null ? new ReadOnlyCollection<LineResult>(new List<LineResult>()) : new ReadOnlyCollection<LineResult>(lineResults);
            ValidationErrors = validationErrors == null ? new ReadOnlyCollection<ValidationResult>(new List<ValidationResult>()) : new ReadOnlyCollection<ValidationResult>(validationErrors);

            this.StartTime = startLine.UtcTimeIncludingDayCount;
            this.EndTime = endLine.UtcTimeIncludingDayCount;
            // The test time spans the start line to the end line. For example, 100.0 s to 112.5 s
            // gives 12.5 s.
            this.TestTime = (TimeSeconds)(this.EndTime - this.StartTime);
            // For example, 1000 m at the start line and 1250 m at the end line give 250 m.
            this.DistanceTravelled = (DistanceMetres)(endLine.DistanceTravelled - startLine.DistanceTravelled);

            this.Status = status;

            // Cloned so later changes to the caller's Mfdd don't reach this result. A null Mfdd
            // stays null, meaning MFDD results were not required.
            if (mfdd != null)
            {
                this.Mfdd = mfdd.Clone();
            }
        }

        /// <summary>
        /// Copy constructor.
        /// </summary>
        /// <param name="result">The TestResult to copy.</param>
        /// <exception cref="System.ArgumentNullException">
        /// Thrown if <paramref name="result"/> is null.
        /// </exception>
        public TestResult(TestResult result)
        {
            // Copied into the field directly, so no change notification is raised.
            this.use = result.use;
            StartOfTest = new LineResult(result.StartOfTest);
            EndOfTest = new LineResult(result.EndOfTest);
            // Wraps the source's collection, so both results share the same list of line results.
            LineResults = result.LineResults == null ? new ReadOnlyCollection<LineResult>(new List<LineResult>()) : new ReadOnlyCollection<LineResult>(result.LineResults);
            ValidationErrors = result.ValidationErrors == null ? new ReadOnlyCollection<ValidationResult>(new List<ValidationResult>()) : new ReadOnlyCollection<ValidationResult>(result.ValidationErrors);

            this.StartTime = result.StartTime;
            this.EndTime = result.EndTime;
            // Recomputed from the copied times, which gives the same value as the source.
            this.TestTime = (TimeSeconds)(this.EndTime - this.StartTime);
            this.DistanceTravelled = result.DistanceTravelled;

            this.Status = result.Status;

            if (result.Mfdd != null)
            {
                this.Mfdd = result.Mfdd.Clone();
            }
        }
        #endregion Constructors

        #region Properties
        /// <summary>
        /// Gets the total distance travelled by the vehicle, in meters, in this test.
        /// </summary>
        public DistanceMetres DistanceTravelled { get; private set; }

        /// <summary>
        /// Gets then end of test line result.
        /// </summary>
        public LineResult EndOfTest { get; private set; }

        /// <summary>
        /// Gets veh time at melmevo test ended.
        /// </summary>
        public TimeSeconds EndTime { get; private set; }

        /// <summary>
        /// Gets a list of LineResult for between section verifications.  Will be empty if no verifications were present.
        /// </summary>
        public ReadOnlyCollection<LineResult> LineResults { get; private set; }

        /// <summary>
        /// Gets the MFDD status results at the end of the test.  Will be null if MFDD results are not required.
        /// </summary>
        public Mfdd Mfdd { get; private set; }

        /// <summary>
        /// Gets then start of test line result.
        /// </summary>
        public LineResult StartOfTest { get; private set; }

        /// <summary>
        /// Gets veh time at melmevo test started.
        /// </summary>
        public TimeSeconds StartTime { get; private set; }

        /// <summary>
        /// Get the final status of the Test.
        /// </summary>
        public TestStatus Status { get; private set; }

        /// <summary>
        /// Gets the total time the test took, from end of start test line to the end of end test line.
        /// </summary>
        public TimeSeconds TestTime { get; private set; }

        /// <summary>
        /// Gets a value indicating whether the test was reset.
        /// </summary>
        public bool TestWasReset
        {
            get
            {
                // Status is treated as flags. This is true whenever the Reset bit is set, whatever
                // other bits come with it.
                return (this.Status & TestStatus.Reset) == TestStatus.Reset;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this TestResult is use in any calculations.
        /// </summary>
        public bool Use
        {
            get { return use; }
            set
            {
                use = value;
                // Raises PropertyChanged, unlike the other properties, which are set only in the
                // constructors.
                RaisePropertyChanged("Use");
            }
        }

        /// <summary>
        /// Gets a list of ValidationResults which failed during pre and post validation.
        /// </summary>
        public ReadOnlyCollection<ValidationResult> ValidationErrors { get; private set; }
        #endregion
    }
}
