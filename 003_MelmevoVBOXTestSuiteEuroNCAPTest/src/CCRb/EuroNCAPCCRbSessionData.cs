namespace Melmevo.VBOXTestSuite.EuroNCAPTest.CCRb
{
  /// <summary>
  /// Class that holds session data
  /// </summary>
  public class EuroNCAPCCRbSessionData : EuroNCAPSessionData
  {
    
  }
}
