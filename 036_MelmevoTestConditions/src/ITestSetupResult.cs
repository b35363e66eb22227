/*
 * Groups a setup's line results and test results as two mutable lists.
 */
using System.Collections.Generic;

namespace Melmevo.TestConditions
{
    public interface ITestSetupResult
    {
        List<ILineResult> LineResults { get; }
        List<ITestResult> TestResults { get; }
    }
}
