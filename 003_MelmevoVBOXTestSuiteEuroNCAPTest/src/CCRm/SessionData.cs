namespace Melmevo.VBOXTestSuite.EuroNCAPTest.CCRm
{
  /// <summary>
  /// A class that holds the session data for the EuroNCAP CCRm
  /// </summary>
  public class SessionData : SessionDataCommon
  {
    
  }
}
