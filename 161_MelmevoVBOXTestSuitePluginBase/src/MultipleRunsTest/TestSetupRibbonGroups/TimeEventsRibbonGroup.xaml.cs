using System;
using System.ComponentModel.Composition;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;

namespace Melmevo.VBOXTestSuite.PluginBase.MultipleRunsTest.TestSetupRibbonGroups;

/// <summary>
/// Interaction logic for TimeEventsRibbonGroup.xaml
/// </summary>
public partial class TimeEventsRibbonGroup : System.Windows.Controls.Ribbon.RibbonGroup
{
    public TimeEventsRibbonGroup()
    {
        InitializeComponent();
    }

    /// <summary>
    /// RibbonTextBox_PreviewLostKeyboardFocus
    /// </summary>
    /// <param name="sender">sender</param>
    /// <param name="e">e</param>
    private void RibbonTextBox_PreviewLostKeyboardFocus(object? sender, KeyboardFocusChangedEventArgs e)
    {
        // Explicitly update the source before closing the drop down.
        var ribbonTextBoxFocusedControl = sender as TextBox;
        // Pushes the typed text to its source now, since the box can lose focus when its drop-down
        // closes and the binding might otherwise never commit.
        var bindingExpression = ribbonTextBoxFocusedControl?.GetBindingExpression(TextBox.TextProperty);
        if (bindingExpression == null) return;
        bindingExpression.UpdateSource();
    }

    /// <summary>
    /// RibbonTextBox_IsVisibleChanged
    /// </summary>
    /// <param name="sender">sender</param>
    /// <param name="e">e</param>
    private void RibbonTextBox_IsVisibleChanged(object? sender, System.Windows.DependencyPropertyChangedEventArgs e)
    {
        var textBox = sender as TextBox;
        if (textBox == null) return;

        // Interactions with ribbon textboxes were proving tricky. Focus was
        // not being restored to the control upon selecting the control in ribbon
        // after it had been closed. The following fixes this issue
        if (!(bool)e.NewValue)
        {
            // Explicitly update the source when the control is hidden
            var selectedRibbonTextBoxTextPropertyBindingExpression = textBox.GetBindingExpression(TextBox.TextProperty);
            selectedRibbonTextBoxTextPropertyBindingExpression?.UpdateSource();
        }
        else
        {
            // Focus is set after layout at Render priority, because focusing while the box is only
            // just becoming visible did not stick.
            Dispatcher.BeginInvoke(DispatcherPriority.Render, new Action(() =>
            {
                Keyboard.Focus(textBox);
                // Puts the caret after the last character so typing appends to the existing value.
                textBox.CaretIndex = textBox.Text.Length;
            }));
        }
    }
}
