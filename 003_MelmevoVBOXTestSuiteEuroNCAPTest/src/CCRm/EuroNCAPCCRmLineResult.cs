namespace Melmevo.VBOXTestSuite.EuroNCAPTest.CCRm
{
  /// <summary>
  /// Result of the test run single line 
  /// </summary>
  public class EuroNCAPCCRmLineResult : EuroNCAPLineResultBase
  {
  }
}
