namespace Melmevo.VBOXTestSuite.EuroNCAPTest.CCRb
{
  /// <summary>
  /// Result of the test run single line 
  /// </summary>
  public class EuroNCAPCCRbLineResult : EuroNCAPLineResultBase
  {
  }
}
