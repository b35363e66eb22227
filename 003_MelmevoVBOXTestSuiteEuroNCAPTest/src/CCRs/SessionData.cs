namespace Melmevo.VBOXTestSuite.EuroNCAPTest.CCRs
{
  /// <summary>
  /// A class that holds the session data for the EuroNCAP CCRs
  /// </summary>
  public class SessionData : SessionDataCommon
  {
    
  }
}
