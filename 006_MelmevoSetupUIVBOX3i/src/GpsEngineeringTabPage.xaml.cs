using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using Melmevo.Comms.Serial;
using Melmevo.Core;
using Melmevo.DataSource;

namespace Melmevo.SetupUI.VBOX3i
{
    /// <summary>
    /// Interaction logic for GpsEngineeringTabPage.xaml
    /// </summary>
    public partial class GpsEngineeringTabPage
    {

        #region Dependency Properties

        /// <summary>
        /// Dependency property representing a GPS engine
        /// </summary>
        public static readonly DependencyProperty GpsEngineNumberProperty =
            DependencyProperty.Register("GpsEngineNumber", typeof(GpsEngineNumber), typeof(GpsControl),
                new FrameworkPropertyMetadata(GpsEngineNumber.One, FrameworkPropertyMetadataOptions.None));

        /// <summary>
        /// GPS engine to which the message is going to be sent
        /// </summary>
        [Description("GPS engine to which the message is going to be sent")]
        [Category("Common")]
        [Browsable(true)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public GpsEngineNumber GpsEngineNumber
        {
            get { return (GpsEngineNumber)this.GetValue(GpsEngineNumberProperty); }
            set { this.SetValue(GpsEngineNumberProperty, value); }
        }

        /// <summary>
        /// Dependency property representing the command to execute when the Send button is clicked
        /// </summary>
        public static readonly DependencyProperty SendMessageCommandProperty =
            DependencyProperty.Register("SendMessageCommand", typeof(ICommand), typeof(GpsControl),
                new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.None));

        /// <summary>
        /// Command sending message to a GPS engine
        /// </summary>
        [Description("Command sending message to a GPS engine")]
        [Category("Common")]
        [Browsable(true)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public ICommand SendMessageCommand
        {
            get { return (ICommand)this.GetValue(SendMessageCommandProperty); }
            set { this.SetValue(SendMessageCommandProperty, value); }
        }

        #endregion

        /// <summary>
        /// Constructor
        /// </summary>
        public GpsEngineeringTabPage()
        {
            InitializeComponent();

            // The path is relative to the DataContext; until one is set the command stays null,
            // which the menu handler checks for.
            SetBinding(SendMessageCommandProperty, new Binding("Module.Gps.SendMessage"));

            var binding = new Binding("Module.Gps.EngineToSendMessageTo");
            // OneWayToSource: the page only pushes the chosen engine into the view model and never
            // reads it back.
            binding.Mode = BindingMode.OneWayToSource;
            SetBinding(GpsEngineNumberProperty, binding);
        }

        /// <summary>
        /// Event handler for the click event on the drop down menu items of the send message button
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnSendMessageSplitButtonDropDownMenuClick(object sender, RoutedEventArgs e)
        {
            var senderMenuItem = sender as MenuItem;

            // Menu items are generated from the GpsEngineNumber enum values, so any other
            // DataContext is ignored.
            if (senderMenuItem == null || !(senderMenuItem.DataContext is GpsEngineNumber))
            {
                return;
            }
            
            // Set before executing so the binding has already passed the chosen engine to the view
            // model.
            GpsEngineNumber = (GpsEngineNumber)senderMenuItem.DataContext;

            // Execute is called directly, bypassing any button enable state, so CanExecute is
            // checked first with the same combo text the Send button uses.
            if (this.SendMessageCommand != null && this.SendMessageCommand.CanExecute(SendMessageComboBox.Text))
            {
                this.SendMessageCommand.Execute(SendMessageComboBox.Text);
            }
        }

        /// <summary>
        /// Invalidates requery suggested
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnResponseTextBoxTextChanged(object sender, TextChangedEventArgs e)
        {
            // A reply is not user input, so WPF would not re-query CanExecute on its own; this
            // refreshes command-bound buttons.
            CommandManager.InvalidateRequerySuggested();
        }
    }
}
