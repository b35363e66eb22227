/*
 * User control with no code-behind logic; its constructor only builds the content declared in the
 * matching XAML.
 */
#pragma warning disable CS1591

namespace Melmevo.SetupUI.VBOX3iv2
{
    using System.Windows;
    using System.Windows.Controls;

    /// <summary>
    /// Interaction logic for LineSurveyModeInputSelectionControl.xaml
    /// </summary>
    public partial class LineSurveyModeInputSelectionControl : UserControl
    {
        public LineSurveyModeInputSelectionControl()
        {
            this.InitializeComponent();
        }
    }
}
