namespace Melmevo.VBOXTestSuite.EuroNCAPTest.CCRb
{
  /// <summary>
  /// EuroNCAP Check Condition
  /// </summary>
  public class EuroNCAPCCRbTestCondition : EuroNCAPConditionBase<EuroNCAPCCRbSettings, EuroNCAPCCRbSessionData>
  {
    /// <summary>
    /// Initializes a new instance of the <see cref="EuroNCAPCCRbTestCondition"/> class.
    /// </summary>
    /// <param name="settings">The settings to use with conditions</param>
    /// <param name="sessionData">The session data with channels</param>
    public EuroNCAPCCRbTestCondition(EuroNCAPCCRbSettings settings, EuroNCAPCCRbSessionData sessionData) 
      : base(settings, sessionData)
    {
    }
  }
}
