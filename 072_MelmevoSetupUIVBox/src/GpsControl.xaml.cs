/*
 * Code-behind for a GPS panel that sends a typed message to a chosen GPS engine through the view
 * model. Two dependency properties link to the data context's Module.Gps: SendMessageCommand
 * receives the view model's command, and GpsEngineNumber pushes the picked engine back to it. A
 * split-button menu click first stores the item's engine, then runs the command with the combo box
 * text.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using Melmevo.Comms.Serial;
using Melmevo.WPF.Controls;

namespace Melmevo.SetupUI.VBox
{
    /// <summary>
    /// Interaction logic for GpsControl.xaml
    /// </summary>
    public partial class GpsControl
    {
        #region Constructor
        /// <summary>
        /// Initializes a new instance of the <see cref="GpsControl"/> class.
        /// </summary>
        public GpsControl()
        {
            InitializeComponent();
            // Default one-way binding: the command comes from the view model and is never written
            // back.
            SetBinding(SendMessageCommandProperty, new Binding("Module.Gps.SendMessage"));
            // OneWayToSource makes this control the source: each value set on GpsEngineNumber is
            // written to EngineToSendMessageTo, and changes in the view model never flow back
            // here.
            this.SetBinding(GpsEngineNumberProperty, new Binding("Module.Gps.EngineToSendMessageTo") { Mode = BindingMode.OneWayToSource });
        }
        #endregion

        #region Properties

        #region GPS Engine Number
        public static readonly DependencyProperty GpsEngineNumberProperty = DependencyProperty.Register("GpsEngineNumber", typeof(GpsEngineNumber), typeof(GpsControl), new FrameworkPropertyMetadata(GpsEngineNumber.VBoxGps, FrameworkPropertyMetadataOptions.None));
        [Description("GPS engine to which the message is going to be sent")]
        [Category("Common")]
        [Browsable(true)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public GpsEngineNumber GpsEngineNumber
        {
            get
            {
                return (GpsEngineNumber)GetValue(GpsEngineNumberProperty);
            }
            set
            {
                SetValue(GpsEngineNumberProperty, value);
            }
        }
        #endregion

        #region Send Message Command
        public static readonly DependencyProperty SendMessageCommandProperty = DependencyProperty.Register("SendMessageCommand", typeof(ICommand), typeof(GpsControl), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.None));
        [Description("Command sending message to a GPS engine")]
        [Category("Common")]
        [Browsable(true)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public ICommand SendMessageCommand
        {
            get
            {
                return (ICommand)GetValue(SendMessageCommandProperty);
            }
            set
            {
                SetValue(SendMessageCommandProperty, value);
            }
        }
        #endregion
        #endregion

        #region Event Handlers
        private void OnSendMessageSplitButtonDropDownMenuClick(object sender, RoutedEventArgs e)
        {
            MenuItem menuItem = sender as MenuItem;

            // Only menu items whose DataContext is a GpsEngineNumber value carry an engine choice;
            // any other sender is ignored.
            if (menuItem == null || !(menuItem.DataContext is GpsEngineNumber))
            {
                return;
            }

            // Set before executing so the binding has already updated the view model's target
            // engine when the command runs.
            GpsEngineNumber = (GpsEngineNumber)menuItem.DataContext;
            
            // The combo box text is the message; nothing is sent when the command is unbound or
            // refuses that text.
            if (SendMessageCommand != null && SendMessageCommand.CanExecute(SendMessageComboBox.Text))
            {
                SendMessageCommand.Execute(SendMessageComboBox.Text);
            }
        }

        private void OnResponseTextBoxTextChanged(object sender, TextChangedEventArgs e)
        {
            // Asks WPF to re-evaluate CanExecute for commands tied to CommandManager once a
            // response changes.
            CommandManager.InvalidateRequerySuggested();
        }
        #endregion
    }
}
