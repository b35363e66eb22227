namespace Melmevo.VBOXTestSuite.EuroNCAPTest.CCRb
{
    /// <summary>
    /// The EuroNCAP test service.
    /// </summary>
    public class EuroNCAPCCRbTestService : EuroNCAPTestServiceBase<EuroNCAPCCRbTestViewModel, EuroNCAPCCRbTestResult, EuroNCAPCCRbLineResult>
    {
    }
}
