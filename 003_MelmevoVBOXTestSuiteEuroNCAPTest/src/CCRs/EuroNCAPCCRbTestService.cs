namespace Melmevo.VBOXTestSuite.EuroNCAPTest.CCRs
{
  /// <summary>
  /// Test Service for Euro NCAP VRU Check-Stationary
  /// </summary>
  public class EuroNCAPCCRbTestService : EuroNCAPTestServiceBase<EuroNCAPCCRsTestViewModel, EuroNCAPCCRsTestResult, EuroNCAPCCRsLineResult>
  {
  }
}
