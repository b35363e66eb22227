namespace Melmevo.VBOXTestSuite.EuroNCAPTest.CCRm
{
  /// <summary>
  /// Test Service for Euro NCAP VRU Check-Stationary
  /// </summary>
  public class EuroNCAPCCRbTestService : EuroNCAPTestServiceBase<EuroNCAPCCRmTestViewModel, EuroNCAPCCRmTestResult, EuroNCAPCCRmLineResult>
  {
  }
}
