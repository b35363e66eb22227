/*
 * Category B line result; it adds no members to R139LineResult.
 */
namespace Melmevo.VBOXTestSuite.R139Test.CategoryB
{
    using Melmevo.Core;
    using Melmevo.DataSource;
    using Melmevo.Utilities;
    using Melmevo.VBOXTestSuite.PluginBase;

    public class R139CategoryBLineResult : R139LineResult
    {
    }
}
