/*
 * Category B test result; it adds no members to R139TestResult.
 */
namespace Melmevo.VBOXTestSuite.R139Test.CategoryB
{
    public class R139CategoryBTestResult : R139TestResult
    {
    }
}
