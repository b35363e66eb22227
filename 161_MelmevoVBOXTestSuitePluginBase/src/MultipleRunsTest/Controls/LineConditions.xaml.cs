namespace Melmevo.VBOXTestSuite.PluginBase.MultipleRunsTest.Controls
{
  using System.Windows.Controls;

  /// <summary>
  /// Interaction logic for LineConditions.xaml
  /// </summary>
  public partial class LineConditions : UserControl
  {
    /// <summary>
    /// Builds the elements declared in the matching XAML file.
    /// </summary>
    public LineConditions()
    {
      this.InitializeComponent();
    }
  }
}
