namespace Melmevo.VBOXTestSuite.EuroNCAPTest.CCRs
{
  /// <summary>
  /// A class that holds the test result for this test
  /// </summary>
  public class EuroNCAPCCRsTestResult : EuroNCAPTestResultBase
  {
    
  }
}
