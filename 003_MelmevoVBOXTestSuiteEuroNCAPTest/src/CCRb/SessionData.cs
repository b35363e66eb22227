namespace Melmevo.VBOXTestSuite.EuroNCAPTest.CCRb
{
    /// <summary>
    /// The session data for EuroNCAP
    /// </summary>
    /// <seealso cref="Melmevo.VBOXTestSuite.EuroNCAPTest.SessionDataCommon" />
    public class SessionData : SessionDataCommon
    {
    }
}
