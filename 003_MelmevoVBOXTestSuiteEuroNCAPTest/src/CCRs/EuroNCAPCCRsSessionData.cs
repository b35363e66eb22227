namespace Melmevo.VBOXTestSuite.EuroNCAPTest.CCRs
{
  /// <summary>
  /// Class that holds session data
  /// </summary>
  public class EuroNCAPCCRsSessionData : EuroNCAPSessionData
  {
    
  }
}
