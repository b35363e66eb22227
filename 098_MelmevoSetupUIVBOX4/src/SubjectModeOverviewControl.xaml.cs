/*
 * Exposes a SendSetupToTargetCommand dependency property bound to the data context's
 * SendSetupToTargetViaRadio member, so the markup can reach that command through the control
 * itself.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Melmevo.Setup.ModulesBase;
using Melmevo.DataManger;

namespace Melmevo.SetupUI.VBOX4
{
    /// <summary>
    /// Interaction logic for SubjectModeOverviewControl.xaml
    /// </summary>
    public partial class SubjectModeOverviewControl : UserControl
    {
        public static readonly DependencyProperty SendSetupToTargetCommandProperty =
           DependencyProperty.Register("SendSetupToTargetCommand", typeof(ICommand), typeof(SubjectModeOverviewControl), new FrameworkPropertyMetadata(null));

        public SubjectModeOverviewControl()
        {
            // The binding is set before InitializeComponent. With no explicit source, it follows
            // whatever DataContext the control has or inherits.
            SetBinding(SendSetupToTargetCommandProperty, new System.Windows.Data.Binding("SendSetupToTargetViaRadio"));
            InitializeComponent();
        }

        public ICommand SendSetupToTargetCommand
        {
            get { return (ICommand)GetValue(SendSetupToTargetCommandProperty); }
            set { SetValue(SendSetupToTargetCommandProperty, value); }
        }
    }
}
