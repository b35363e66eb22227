/*
 * Code-behind for a ribbon group of text boxes. It pushes typed text into the bound source when a
 * box loses keyboard focus or is hidden. When a box becomes visible, it gives that box keyboard
 * focus with the caret after the last character. Both handlers act only when the sender is a
 * TextBox and otherwise do nothing.
 */
using Melmevo.DataSource.Win;
using Melmevo.TestConditions;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Ribbon;
using System.Windows.Input;
using System.Windows.Threading;

namespace Melmevo.VBOXTestSuite.PluginBase.MultipleRunsTest.TestSetupRibbonGroups
{
    /// <summary>
    /// Interaction logic for GateRibbonGroup.xaml
    /// </summary>
    /// 

    public partial class GateRibbonGroup : RibbonGroup
    {
        private void RibbonTextBox_PreviewLostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            // Calling UpdateSource here commits the edit before focus leaves, whatever the
            // binding's UpdateSourceTrigger is; a box without a Text binding is skipped.
            var sourceBdExpr = (sender as TextBox)?.GetBindingExpression(TextBox.TextProperty);
            if (sourceBdExpr == null)
                return;

            sourceBdExpr.UpdateSource();
        }
        public GateRibbonGroup()
        {
            InitializeComponent();
        }

        private void RibbonTextBox_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            TextBox ribbonTextbox = sender as TextBox;

            if (ribbonTextbox is null)
                return;

            if ((bool)e.NewValue)
            {
                // This is queued at Render priority rather than run inline, so the focus and caret
                // move happen after the current visibility change has been handled.
                Dispatcher.BeginInvoke(new Action(() =>
                {
                    Keyboard.Focus(ribbonTextbox);
                    // Text of "12.5" puts the caret at index 4, after the last character.
                    ribbonTextbox.CaretIndex = ribbonTextbox.Text.Length;
                }), DispatcherPriority.Render);
            }
            else
            {
                // Hiding a box commits its text, so an edit left in a box that disappears still
                // reaches the source.
                ribbonTextbox.GetBindingExpression(TextBox.TextProperty)?.UpdateSource();
            }
        }
    }
}
