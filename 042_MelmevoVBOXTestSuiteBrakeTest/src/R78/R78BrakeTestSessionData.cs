/*
 * R78-specific session data type, requested by the service when it builds the report header; it
 * adds no members.
 */
namespace Melmevo.VBOXTestSuite.BrakeTest.R78
{
    public class R78BrakeTestSessionData : BrakeTestSessionData
    {

    }
}
