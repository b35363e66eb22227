namespace Melmevo.VBOXTestSuite.EuroNCAPTest.CCRs
{
  using Melmevo.DataSource;
  using Melmevo.VBOXTestSuite.PluginBase;

  /// <summary>
  /// Result of the test run single line 
  /// </summary>
  public class EuroNCAPCCRsLineResult : EuroNCAPLineResultBase
  {
  }
}
