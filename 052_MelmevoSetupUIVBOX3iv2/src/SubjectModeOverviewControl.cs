/*
 * User control exposing an ICommand dependency property. The constructor binds that property to
 * the SendSetupToTargetViaRadio property of the inherited data context, so the command becomes
 * available through SendSetupToTargetCommand once a data context supplies it.
 */
#pragma warning disable CS1591

namespace Melmevo.SetupUI.VBOX3iv2
{
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Data;
    using System.Windows.Input;
    using Melmevo.VBox.Setup;

    /// <summary>
    /// Interaction logic for SubjectModeOverviewControl.xaml
    /// </summary>
    public partial class SubjectModeOverviewControl : UserControl
    {
        /// <summary>
        /// The default is null, so the command stays null until the binding resolves to a value.
        /// </summary>
        public static readonly DependencyProperty SendSetupToTargetCommandProperty =
          DependencyProperty.Register("SendSetupToTargetCommand", typeof(ICommand), typeof(SubjectModeOverviewControl),
          new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.None));

        public SubjectModeOverviewControl()
        {
            // The binding has no explicit source, so it resolves against whatever data context the
            // control has or inherits.
            this.SetBinding(SubjectModeOverviewControl.SendSetupToTargetCommandProperty, new Binding("SendSetupToTargetViaRadio"));
            InitializeComponent();
        }

        public ICommand SendSetupToTargetCommand
        {
            get
            {
                // The as cast yields null instead of throwing if the stored value is not an
                // ICommand.
                return GetValue(SubjectModeOverviewControl.SendSetupToTargetCommandProperty) as ICommand;
            }

            set
            {
                this.SetValue(SubjectModeOverviewControl.SendSetupToTargetCommandProperty, value);
            }
        }
    }
}
