namespace Melmevo.VBOXTestSuite.EuroNCAPTest.CCRb
{
  using System.Collections.Generic;
  using System.Runtime.Serialization;
  using Core;
  using PluginBase;

  /// <summary>
  /// A class holding the settings for this test plugin
  /// </summary>
  [DataContract]
  public class EuroNCAPCCRbSettings : EuroNCAPSettingsBase
  {
    /// <summary>
    /// Gets the heading with the test parameters
    /// </summary>
    protected override HeadingTitle HeadingWithParameters => new HeadingTitle(
      Properties.Resources.EuroNCAPCCRbHeaderText, 
      new List<HeadingTitle.TitleElemment>
      {
        new HeadingTitle.TitleElemment
        {
          // StartT2C is shown in the heading as a time parameter.
          Value = this.StartT2C, UnitType = ParameterUnitType.Time,
        },
      });
  }
}
