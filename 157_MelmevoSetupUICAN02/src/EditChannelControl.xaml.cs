using Melmevo.DataSource;
using Melmevo.MVVM;
using Melmevo.VBox.Setup;
using System;
using System.Windows;
using System.Windows.Controls;

namespace Melmevo.SetupUI.CAN02
{
    /// <summary>
    /// Interaction logic for EditChannelControl.xaml.
    /// </summary>
    public partial class EditChannelControl : UserControl
    {
        #region Dependency properties

        /// <summary>
        /// Dependency property for <see cref="IsExtended"/>.
        /// </summary>
        public static readonly DependencyProperty IsExtendedProperty =
                DependencyProperty.Register("IsExtended", typeof(bool), typeof(EditChannelControl), new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.None, OnDependencyPropertyChanged));

        /// <summary>
        /// Dependency property for <see cref="EditedSignal"/>.
        /// </summary>
        public static readonly DependencyProperty EditedSignalProperty = DependencyProperty.Register("EditedSignal", typeof(CanFullSignal), typeof(EditChannelControl), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.None, OnDependencyPropertyChanged));

        #endregion Dependency properties

        #region Constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="EditChannelControl"/> class.
        /// </summary>
        public EditChannelControl()
        {
            InitializeComponent();
        }

        #endregion Constructor

        #region Methods

        /// <summary>
        /// Gets or sets a value indicating whether <see cref="CanSignal"/> is extended.
        /// </summary>
        [System.ComponentModel.Description("IsExtended property for the signal")]
        [System.ComponentModel.Category("Common")]
        [System.ComponentModel.Browsable(false)]
        [System.ComponentModel.DesignerSerializationVisibilityAttribute(System.ComponentModel.DesignerSerializationVisibility.Visible)]
        public bool IsExtended
        {
            get
            {
                return (bool)GetValue(IsExtendedProperty);
            }

            set
            {
                this.SetValue(IsExtendedProperty, value);
            }
        }

        /// <summary>
        /// Static Event handler for Dependency property.
        /// </summary>
        /// <param name="dependencyObject"> dependency object.</param>
        /// <param name="e"> Dependency property argument.</param>
        private static void OnDependencyPropertyChanged(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs e)
        {
            // Both dependency properties share this handler, so it runs whether the flag or the
            // signal changes. Assigning a new signal pushes the control's current flag onto it.
            if (dependencyObject is EditChannelControl control)
            {
                // Before a signal is assigned, the flag is only stored on the control and is
                // copied across once a signal arrives.
                if (control.EditedSignal != null)
                {
                    control.EditedSignal.IsExtended = control.IsExtended;
                }
            }
        }

        /// <summary>
        /// Gets or sets the edited signal.
        /// </summary>
        [System.ComponentModel.Description("The edited CAN signal")]
        [System.ComponentModel.Category("Common")]
        [System.ComponentModel.Browsable(false)]
        [System.ComponentModel.DesignerSerializationVisibilityAttribute(System.ComponentModel.DesignerSerializationVisibility.Visible)]
        public CanFullSignal EditedSignal
        {
            get
            {
                return (CanFullSignal)GetValue(EditedSignalProperty);
            }

            set
            {
                SetValue(EditedSignalProperty, value);
            }
        }

        /// <summary>
        /// Handles the on database click.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="RoutedEventArgs"/> instance containing the event data.</param>
        private void OnDatabaseClick(object sender, RoutedEventArgs e)
        {
            // The dialog is opened for database lookup only, so the channel property and
            // definition sections are hidden.
            var dialog = new CANChannelPropertiesDialog
            {
                ShowChannelProperties = false,
                ShowChannelDefinition = false,
            };
            dialog.DataContext = this.DataContext;
            // The dialog edits a temporary copy, so cancelling leaves the edited signal untouched.
            // The callback always returns false.
            var editedChannel = new VciChannel(0, c => { return false; });
            editedChannel.Copy(this.EditedSignal);
            dialog.EditedChannel = editedChannel;

            var module = this.DataContext as ILiveData;
            if (module != null)
            {
                // Live data is requested only while the dialog is open and is switched off again
                // after it closes, whatever the result.
                module.IsLiveDataRequired = true;
            }

            bool? dialogResult = dialog.ShowDialog();
            // ShowDialog returns a nullable bool, and only an explicit true copies the chosen
            // values back.
            if (dialogResult == true)
            {
                this.EditedSignal.Copy(dialog.EditedChannel as ICanSignal);
            }

            if (module != null)
            {
                module.IsLiveDataRequired = false;
            }
        }

        /// <summary>
        /// Text box textchanged event handler.
        /// </summary>
        /// <param name="sender">Event sender.</param>
        /// <param name="e">Event arguments.</param>
        private void TextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (sender is TextBox textBox)
            {
                // The caret position is saved first because assigning Text moves the caret. Each
                // replacement is one character for one, so the saved index stays valid.
                int index = textBox.SelectionStart;
                var str = textBox.Text;
                // "a b[1]" becomes "a_b(1)".
                str = str.Replace(' ', '_');
                str = str.Replace('[', '(');
                str = str.Replace(']', ')');
                // Text is written back only when something was replaced. Assigning it raises
                // TextChanged again, and the second pass finds nothing to replace, so the handler
                // stops there.
                if (!string.Equals(textBox.Text, str))
                {
                    textBox.Text = str;
                }

                textBox.SelectionStart = index;
            }
        }
        #endregion Methods
    }
}
