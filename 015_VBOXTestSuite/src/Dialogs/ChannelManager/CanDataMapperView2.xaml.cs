/*
 * Code-behind for the channel name and description page. It acts as an ITransitionEventListener,
 * removing the watermarks from both text boxes when a page transition starts and restoring them
 * when the transition completes.
 */
using System.Windows;
using System.Windows.Controls;
using Melmevo.WPF.Controls.CAN.Controls.Explorer;
using Melmevo.WPF.Controls.CAN;
using Melmevo.DataSource.CanFd;
using VBOXTestSuite.Properties;
using Melmevo.WPF.Utilities;

namespace VBOXTestSuite.Dialogs.ChannelManager;

/// <summary>
/// Interaction logic for CanDataMapperView2.xaml
/// </summary>
public partial class CanDataMapperView2 : ITransitionEventListener
{
    #region Constructor
    public CanDataMapperView2()
    {
        InitializeComponent();

    }

    public void ReplacementTransitionStarted()
    {
        // Clearing the watermarks here keeps them out of the content while the transition is
        // running.
        txtChannelName.ClearValue(WatermarkService.WatermarkProperty);
        txtDescription.ClearValue(WatermarkService.WatermarkProperty);
    }

    public void TransitionCompleted()
    {
        // The channel name watermark is a TextBlock with font size 20, while the description
        // watermark is the plain resource string.
        txtChannelName.SetValue(WatermarkService.WatermarkProperty, new TextBlock { Text = VBOXTestSuite.Properties.Resources.EnterChannelName, FontSize = 20 });
        txtDescription.SetValue(WatermarkService.WatermarkProperty, VBOXTestSuite.Properties.Resources.EnterDescription);
    }
    #endregion Constructor
}
