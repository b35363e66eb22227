using System.Windows;
using System.Windows.Controls;
using Melmevo.SatGen.Core;

namespace Melmevo.SatGen
{
    /// <summary>
    /// Asks for the user name and password of a proxy that refused the connection (App's start-up check).
    /// The password is handed out in the form that ProxyHelper.GetProxy takes.
    /// </summary>
    internal class ProxyCredentialsWindow : Window
    {
        private readonly TextBlock incorrectCredentialsText;
        private readonly TextBox userNameBox;
        private readonly PasswordBox passwordBox;

        public ProxyCredentialsWindow(string server)
        {
            Title = server;
            SizeToContent = SizeToContent.WidthAndHeight;
            WindowStartupLocation = WindowStartupLocation.CenterOwner;
            ResizeMode = ResizeMode.NoResize;

            incorrectCredentialsText = new TextBlock { Text = "The proxy refused the user name or password.", Visibility = Visibility.Collapsed };
            userNameBox = new TextBox { MinWidth = 200 };
            passwordBox = new PasswordBox { MinWidth = 200 };

            var ok = new Button { Content = "OK", IsDefault = true, MinWidth = 75 };
            ok.Click += (sender, e) =>
            {
                Result = MessageResult.OK;
                DialogResult = true;
            };
            var cancel = new Button { Content = "Cancel", IsCancel = true, MinWidth = 75 };

            var buttons = new StackPanel { Orientation = Orientation.Horizontal, HorizontalAlignment = HorizontalAlignment.Right };
            buttons.Children.Add(ok);
            buttons.Children.Add(cancel);

            var panel = new StackPanel { Margin = new Thickness(10) };
            panel.Children.Add(new TextBlock { Text = server });
            panel.Children.Add(incorrectCredentialsText);
            panel.Children.Add(userNameBox);
            panel.Children.Add(passwordBox);
            panel.Children.Add(buttons);
            Content = panel;
        }

        /// <summary>OK when the user gave credentials; Cancel otherwise.</summary>
        public MessageResult Result { get; private set; } = MessageResult.Cancel;

        /// <summary>Shows that the credentials given before were refused.</summary>
        public bool IncorrectCredentials
        {
            get => incorrectCredentialsText.Visibility == Visibility.Visible;
            set => incorrectCredentialsText.Visibility = value ? Visibility.Visible : Visibility.Collapsed;
        }

        public string UserName => userNameBox.Text;

        /// <summary>The password, encrypted as ProxyHelper.GetProxy takes it.</summary>
        public string Password => Web.ProxyHelper.EncryptPassword(passwordBox.Password);
    }
}
