/*
 * Holds a string token and, whenever it changes to non-blank text, broadcasts an
 * InformationMessage through the MVVM Light default messenger with that token, so only recipients
 * registered for the same token receive it.
 */
using System.Windows;
using System.Windows.Controls;
using System.ComponentModel;
using GalaSoft.MvvmLight.Messaging;
using Melmevo.Core;
using Melmevo.WPF.Utilities;
using Melmevo.WPF.Controls;
using Melmevo.MVVM;
using Melmevo.Setup.SpeedSensorWithKalmanFilter;

namespace Melmevo.SetupUI.VBOX3iSS
{
  /// <summary>
  /// Interaction logic for AdasControl.xaml
  /// </summary>
  public partial class AdasControl : UserControl
  {
    public AdasControl()
    {
      InitializeComponent();
    }

    public static readonly DependencyProperty MessageIdToSendProperty =
      DependencyProperty.Register("MessageIdToSend", typeof(string), typeof(AdasControl),
      new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.None, OnMessageIdToSendPropertyChanged));

    [Description("MessageToSend")]
    [Category("Common")]
    [Browsable(true)]
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    public string MessageIdToSend
    {
      get { return (string)GetValue(MessageIdToSendProperty); }
      set { SetValue(MessageIdToSendProperty, value); }
    }
    private static void OnMessageIdToSendPropertyChanged(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs e)
    {
      // Null, empty or whitespace tokens send nothing, and because WPF calls this only when the
      // value actually changes, assigning the same token again does not resend.
      if (!string.IsNullOrWhiteSpace(e.NewValue as string))
        Messenger.Default.Send(new InformationMessage(), e.NewValue as string);
    }
  }
}
