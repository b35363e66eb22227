/*
 * Turns a string property change into a broadcast on the MVVM Light default messenger, and decides
 * whether an ADAS data-at-target element is shown. Setting MessageIdToSend to a non-blank string
 * sends a new InformationMessage, using that string as the token. DataAtTargetVisibilityConverter
 * gives Visible only when the first bound value is true, the mode is one or two turning points and
 * the sub-mode equals BaseModulesResources.Subject; in every other case it gives Collapsed.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using GalaSoft.MvvmLight.Messaging;
using Melmevo.Core;
using Melmevo.SetupUI.VBOX3i.Properties;
using Melmevo.VBox.Setup;
using Melmevo.Setup.ModulesBase;
using Melmevo.VBox.Setup.Properties;
using Melmevo.WPF.Utilities;
using Melmevo.WPF.Controls;
using Melmevo.Utilities;
using System.Runtime;
using System.Windows.Media.Animation;

namespace Melmevo.SetupUI.VBOX3i
{
    /// <summary>
    /// Interaction logic for AdasControl.xaml
    /// </summary>
    public partial class AdasControl : UserControl
    {
        /// <summary>
        /// Identifies the <see cref="MessageIdToSend"/> property.
        /// </summary>
        public static readonly DependencyProperty MessageIdToSendProperty =
            DependencyProperty.Register("MessageIdToSend", typeof(string), typeof(AdasControl),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.None, OnMessageIdToSendPropertyChanged));

        /// <summary>
        /// Gets or sets the value of the <see cref="MessageIdToSend"/> property.
        /// </summary>
        [Description("MessageToSend")]
        [Category("Common")]
        [Browsable(true)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public string MessageIdToSend
        {
            get { return (string)GetValue(MessageIdToSendProperty); }
            set { SetValue(MessageIdToSendProperty, value); }
        }

        /// <summary>
        /// Initialises a new instance of the <see cref="AdasControl"/> class.
        /// </summary>
        public AdasControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Raised when the <see cref="MessageIdToSend"/> property is changed.
        /// </summary>
        /// <param name="dependencyObject">The dependency object.</param>
        /// <param name="e">The <see cref="System.Windows.DependencyPropertyChangedEventArgs"/> instance containing the event data.</param>
        private static void OnMessageIdToSendPropertyChanged(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs e)
        {
            // A null value, such as when the property is cleared, sends nothing. WPF calls this
            // callback only when the value actually changes, so setting the same id twice sends
            // one message.
            if (e.NewValue is string messageIdToSend)
            {
                if (!string.IsNullOrWhiteSpace(messageIdToSend))
                {
                    // Only recipients registered with this same token receive the message.
                    Messenger.Default.Send(new InformationMessage(), messageIdToSend);
                }
            }
        }
    }

    internal class DataAtTargetVisibilityConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            var visibility = Visibility.Collapsed;
            // While any binding is unresolved, for example during loading, the element stays
            // collapsed and no value is cast.
            if (values.Where(i => i == DependencyProperty.UnsetValue).Any())
            {
                return visibility;
            }

            // The first value gates the rest: false keeps the element collapsed.
            if ((bool)values[0])
            {
                var adasMode = values[1];

                if (adasMode is AdasMode ham)
                {
                    // A sub-mode that is not a string becomes null, which leaves the element
                    // collapsed.
                    var adasSubMode = values[2] as string;
                    if (adasSubMode != null)
                    {
                        if (ham == AdasMode.OneTurningPoint || ham == AdasMode.TwoTurningPoints)
                        {
                            // string.Equals here is ordinal and case-sensitive. For example,
                            // TwoTurningPoints with a sub-mode equal to Subject gives Visible,
                            // while the same mode with any other sub-mode gives Collapsed.
                            if (string.Equals(adasSubMode, BaseModulesResources.Subject))
                            {
                                visibility = Visibility.Visible;
                            }
                        }
                    }
                }
            }

            return visibility;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            // The converter only works one way, from source to view.
            throw new NotImplementedException();
        }
    }
}
