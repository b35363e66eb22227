/*
 * Lets XAML fire a messenger notification by setting a property on this control. Whenever
 * MessageIdToSend changes to a non-blank string, the change callback broadcasts an
 * InformationMessage through the default MvvmLight messenger, using that string as the token, so
 * only recipients registered for that token receive it.
 */
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Controls;
using GalaSoft.MvvmLight.Messaging;
using Melmevo.WPF.Utilities;

namespace Melmevo.SetupUI.VBox
{
    /// <summary>
    /// Interaction logic for AdasControl.xaml
    /// </summary>
    public partial class AdasControl : UserControl
    {
        /// <summary>
        /// Defaults to null and wires in the change callback, which WPF invokes after each change
        /// of the property's effective value.
        /// </summary>
        public static readonly DependencyProperty MessageIdToSendProperty =
            DependencyProperty.Register(nameof(MessageIdToSend), typeof(string), typeof(AdasControl), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.None, OnMessageIdToSendPropertyChanged));

        public AdasControl()
        {
            InitializeComponent();
        }

        [Description("MessageToSend")]
        [Category("Common")]
        [Browsable(true)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public string MessageIdToSend
        {
            get
            {
                return (string)GetValue(MessageIdToSendProperty);
            }

            set
            {
                SetValue(MessageIdToSendProperty, value);
            }
        }

        private static void OnMessageIdToSendPropertyChanged(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs e)
        {
            var messageId = e.NewValue as string;
            // Clearing the property or setting an empty or whitespace id broadcasts nothing.
            if (!string.IsNullOrWhiteSpace(messageId))
            {
                Messenger.Default.Send(new InformationMessage(), messageId);
            }
        }
    }
}
