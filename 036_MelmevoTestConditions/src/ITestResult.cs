using System.Collections.ObjectModel;
using Melmevo.DataSource;

namespace Melmevo.TestConditions
{
    /// <summary>
    /// The result of one test run: start and end lines, times, distance and validation errors.
    /// </summary>
    public interface ITestResult
    {
        DistanceMetres DistanceTravelled { get; }
        LineResult EndOfTest { get; }
        TimeSeconds EndTime { get; }
        LineResult StartOfTest { get; }
        TimeSeconds StartTime { get; }
        TimeSeconds TestTime { get; }
        ReadOnlyCollection<ValidationResult> ValidationErrors { get; }

        /// <summary>
        /// True if the test has been reset by the user during the run.
        /// </summary>
        bool TestWasReset { get; }
    }
}
