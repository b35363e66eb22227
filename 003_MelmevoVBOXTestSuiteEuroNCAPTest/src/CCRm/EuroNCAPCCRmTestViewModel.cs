namespace Melmevo.VBOXTestSuite.EuroNCAPTest.CCRm
{
  using Core;
  using Melmevo.VBOXTestSuite.PluginBase.MultipleRunsTest;
  using Melmevo.WPF.Controls;
  using PluginBase;
  using System.Runtime.Serialization;

  /// <summary>
  /// A class that holds the test plugin
  /// </summary>
  [DataContract]
  [PluginViewModel(GroupIdentifier = PluginGroups.EuroNCAP, ProductIdentifier = "BAN")]
  public class EuroNCAPCCRmTestViewModel : EuroNCAPTestBase<EuroNCAPCCRmTestResult, EuroNCAPCCRmLineResult>
  {
    /// <summary>
    /// Gets the title of the plugin
    /// </summary>
    public override string Title => Properties.Resources.CCRmTitle;

    /// <summary>
    /// Gets the description of the plugin
    /// </summary>
    public override string Description => Properties.Resources.CCRmDescription;

    /// <summary>
    /// Gets the category for the test plugin
    /// </summary>
    public override PluginViewModelBase.Category PluginCategory => Category.ADAS;
  }
}
