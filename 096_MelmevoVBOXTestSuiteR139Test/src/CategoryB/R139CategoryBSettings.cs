/*
 * Category B settings; it adds no members to R139Settings.
 */
namespace Melmevo.VBOXTestSuite.R139Test.CategoryB
{
    public class R139CategoryBSettings : R139Settings
    {
    }
}
