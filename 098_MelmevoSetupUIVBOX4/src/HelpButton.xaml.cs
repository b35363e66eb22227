using GalaSoft.MvvmLight.Messaging;
using Melmevo.VBox.Setup;
using System.Windows;
using System.Windows.Controls;

namespace Melmevo.SetupUI.VBOX4
{
    /// <summary>
    /// Interaction logic for HelpButton.xaml
    /// </summary>
    public partial class HelpButton : Button
    {
        /// <summary>
        /// The help text <see cref="DependencyProperty"/>.
        /// </summary>
        public static readonly DependencyProperty HelpTextProperty =
            DependencyProperty.Register("HelpText", typeof(string), typeof(HelpButton),
                new PropertyMetadata(null, OnHelpTextChanged));


        /// <summary>
        /// The help text used to show help information to the user
        /// </summary>
        public string HelpText
        {
            get { return (string)GetValue(HelpTextProperty); }
            set { SetValue(HelpTextProperty, value); }
        }

        /// <summary>
        /// Keeps the Click handler attached only while the help text is non-empty. Detaching for
        /// the old value first means a change between two non-empty texts never attaches it twice.
        /// </summary>
        private static void OnHelpTextChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is HelpButton help)
            {
                if (e.OldValue is string oldString)
                {
                    if (!string.IsNullOrEmpty(oldString))
                        help.Click -= help.HelpButton_Click;
                }
                if (e.NewValue is string newString)
                {
                    if (!string.IsNullOrEmpty(newString))
                        help.Click += help.HelpButton_Click;
                }
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="HelpButton"/> class.
        /// </summary>
        public HelpButton()
        {
            InitializeComponent();
        }

        private void HelpButton_Click(object sender, RoutedEventArgs e)
        {
            // Sends the current help text as an information prompt through the default messenger.
            // The button does not display it itself.
            Messenger.Default.Send(ShowUserPromptMessage.Create(Properties.Resources.Information, HelpText));
        }
    }
}
