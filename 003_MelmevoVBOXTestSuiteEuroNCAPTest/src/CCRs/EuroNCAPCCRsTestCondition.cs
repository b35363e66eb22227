namespace Melmevo.VBOXTestSuite.EuroNCAPTest.CCRs
{
  /// <summary>
  /// VRU Check Condition
  /// </summary>
  public class EuroNCAPCCRsTestCondition : EuroNCAPConditionBase<EuroNCAPCCRsSettings, EuroNCAPCCRsSessionData>
  {
    /// <summary>
    /// Initializes a new instance of the <see cref="EuroNCAPCCRsTestCondition"/> class.
    /// </summary>
    /// <param name="settings">The settings to use with conditions</param>
    /// <param name="sessionData">The session data with channels</param>
    public EuroNCAPCCRsTestCondition(EuroNCAPCCRsSettings settings, EuroNCAPCCRsSessionData sessionData) 
      : base(settings, sessionData)
    {
    }
  }
}
