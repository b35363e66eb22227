namespace Melmevo.VBOXTestSuite.EuroNCAPTest.CCRm
{
  /// <summary>
  /// EuroNCAP Check Condition
  /// </summary>
  public class EuroNCAPCCRmTestCondition : EuroNCAPConditionBase<EuroNCAPCCRmSettings, EuroNCAPCCRmSessionData>
  {
    /// <summary>
    /// Initializes a new instance of the <see cref="EuroNCAPCCRmTestCondition"/> class.
    /// </summary>
    /// <param name="settings">The settings to use with conditions</param>
    /// <param name="sessionData">The session data with channels</param>
    public EuroNCAPCCRmTestCondition(EuroNCAPCCRmSettings settings, EuroNCAPCCRmSessionData sessionData) 
      : base(settings, sessionData)
    {
    }
  }
}
