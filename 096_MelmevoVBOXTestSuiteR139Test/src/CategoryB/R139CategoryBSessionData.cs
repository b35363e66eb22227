/*
 * Category B session data; it adds no members to R139SessionData.
 */
namespace Melmevo.VBOXTestSuite.R139Test.CategoryB
{
    public class R139CategoryBSessionData : R139SessionData
    {
    }
}
