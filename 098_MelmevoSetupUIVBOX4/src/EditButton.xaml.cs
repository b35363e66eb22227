/*
 * An edit button control that exposes Command, CommandParameter and ButtonContent as bindable
 * dependency properties, with ButtonContent defaulting to the localized Edit resource. Its click
 * handler finds the enclosing EditButton and raises that control's OnClick event; unlike
 * DeleteButton, it changes no list and sends no message.
 */
using GalaSoft.MvvmLight.Messaging;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Melmevo.SetupUI.VBOX4
{
    /// <summary>
    /// Interaction logic for EditButton.xaml
    /// </summary>
    public partial class EditButton : UserControl
    {
        public static readonly DependencyProperty CommandProperty = DependencyProperty.Register(
          "Command",
          typeof(ICommand),
          typeof(EditButton));

        public static readonly DependencyProperty CommandParameterProperty = DependencyProperty.Register(
            "CommandParameter",
            typeof(object),
            typeof(EditButton));

        /// <summary>
        /// The default text is read from the resource string once, at registration, so every
        /// instance shares it unless ButtonContent is set.
        /// </summary>
        public static readonly DependencyProperty ButtonContentProperty = DependencyProperty.Register(
          "ButtonContent",
          typeof(string),
          typeof(EditButton),
          new PropertyMetadata(Melmevo.SetupUI.VBOX4.Properties.Resources.Edit));

        public EditButton()
        {
            InitializeComponent();
        }

        public ICommand Command
        {
            get => (ICommand)this.GetValue(CommandProperty);
            set => this.SetValue(CommandProperty, value);
        }

        public object CommandParameter
        {
            get => this.GetValue(CommandParameterProperty);
            set => this.SetValue(CommandParameterProperty, value);
        }

        public string ButtonContent
        {
            get => (string)this.GetValue(ButtonContentProperty);
            set => this.SetValue(ButtonContentProperty, value);
        }

        /// <summary>
        /// Raised only from Button_Click, after the upward search, with the original routed event
        /// args.
        /// </summary>
        public event System.EventHandler<System.Windows.RoutedEventArgs> OnClick;

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            if (sender is Button rb)
            {
                // The upwards search is so that a custom base command button could be used
                // by client code instead (that still inherits from this class)
                var gby = sender as DependencyObject;
                // Starts at the clicked Button itself and climbs parents until it reaches an
                // EditButton or the root; OnClick is then raised with that ancestor, not the inner
                // Button, as sender.
                while (gby != null && !(gby is EditButton))
                {
                    gby = TreeHelper.GetParentObject(gby);
                }

                if (gby is EditButton che)
                {
                    che.OnClick?.Invoke(che, e);
                }
            }
        }
    }
}
