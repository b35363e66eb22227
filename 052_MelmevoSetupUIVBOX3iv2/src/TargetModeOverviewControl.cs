/*
 * User control with no code-behind logic; its constructor only builds the content declared in the
 * matching XAML markup.
 */
#pragma warning disable CS1591

namespace Melmevo.SetupUI.VBOX3iv2
{
    using System.Windows;
    using System.Windows.Controls;
    using Melmevo.VBox.Setup;
    using static Melmevo.VBox.Setup.Adas;

    /// <summary>
    /// Interaction logic for TargetModeOverviewControl.xaml
    /// </summary>
    public partial class TargetModeOverviewControl : UserControl
    {
        public TargetModeOverviewControl()
        {
            this.InitializeComponent();
        }
    }
}
