namespace Melmevo.VBOXTestSuite.EuroNCAPTest.CCRm
{
  /// <summary>
  /// Class that holds session data
  /// </summary>
  public class EuroNCAPCCRmSessionData : EuroNCAPSessionData
  {
    
  }
}
