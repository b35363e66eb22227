/*
 * Builds an error window from an exception: the innermost exception's message becomes a short text
 * and a formatted report, and both are exposed as read-only properties for binding. Buttons close
 * the window or copy the report to the clipboard, and an expander grows or shrinks the window
 * height.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Reflection;
using System.Windows;
using Properties = VBOXTestSuite.Properties;
using Melmevo.Utilities;

namespace VBOXTestSuite.Dialogs
{
    /// <summary>
    /// Interaction logic for ExceptionDialog.xaml
    /// </summary>
    public partial class ExceptionDialog : Window, INotifyPropertyChanged
    {
        readonly string detailedMessage;
        readonly string mainMessage;

        public ExceptionDialog(Exception ex)
        {
            this.InitializeComponent();

            // GetBaseException walks to the innermost exception, so a wrapped error shows its root
            // cause rather than the wrapper's message.
            mainMessage = ex.GetBaseException().Message;

            detailedMessage = string.Format(Properties.Resources.ExceptionMessageHeader,
                DateTime.Now.ToLongDateString() + " " + DateTime.Now.ToLongTimeString(),
                Environment.MachineName,
                FileVersionInfo.GetVersionInfo(Assembly.GetEntryAssembly().Location).ProductVersion,
                ex.GetBaseException().Message,
                ex.GetBaseException().StackTrace);

            this.PropertyChanged.Raise(this, nameof(MainMessage));
            this.PropertyChanged.Raise(this, nameof(DetailedMessage));
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public string DetailedMessage
        {
            get => detailedMessage;
        }

        public string MainMessage
        {
            get => mainMessage;
        }

        private void Close_OnClick(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void Copy_OnClick(object sender, RoutedEventArgs e)
        {
            Clipboard.SetText(DetailedMessage);
        }

        private void Expander_OnCollapsed(object sender, RoutedEventArgs e)
        {
            // Collapse sets a fixed height, but expand adds to the current height, so alternating
            // the two goes 220, 440, 220.
            this.Height = 220;
        }

        private void Expander_OnExpanded(object sender, RoutedEventArgs e)
        {
            this.Height += 220;
        }
    }
}
