/*
 * A panel where clicking an image toggles one reusable live-data window. The window is created on
 * first use, sized to the width of the owning window, and placed just below it, or above it when
 * the screen has no room below. Closing it only hides it. A text change handler rewrites spaces
 * and square brackets in names and enforces MaxLength.
 */
using Melmevo.WPF.Utilities;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Melmevo.VBox.Setup;

namespace Melmevo.MVVM
{
    /// <summary>
    /// Interaction logic for CANChannelPropertiesPanel.xaml
    /// </summary>
    public partial class CANChannelPropertiesPanel : UserControl
    {
        /// <summary>
        /// The window is created lazily and kept for the panel's lifetime. Its close is always
        /// cancelled, so the same instance is reused.
        /// </summary>
        CanChannelLiveDataDialog liveDataWindow = null;
        
        public CANChannelPropertiesPanel()
        {
            InitializeComponent();
        }

        private void OnImageMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if(liveDataWindow == null)
            {
                liveDataWindow = new CanChannelLiveDataDialog();
                liveDataWindow.Closing += OnLiveDataWindowClosing;
            }
            else if(liveDataWindow.IsVisible)
            {
                liveDataWindow.WindowState = WindowState.Normal;
                liveDataWindow.Hide();
                return;
            }

            // Adding one border width on each side makes the live window line up with the owner's
            // outer edges.
            double borderWidth = SystemParameters.BorderWidth;
            liveDataWindow.WindowState = WindowState.Normal;
            liveDataWindow.DataContext = this.DataContext;
            liveDataWindow.Owner = this.FindVisualParent<Window>();
            liveDataWindow.MinWidth = liveDataWindow.Owner.MinWidth + borderWidth + borderWidth;
            liveDataWindow.Width = liveDataWindow.Owner.ActualWidth + borderWidth + borderWidth;
            // The live window opens without taking focus away from the dialog.
            liveDataWindow.ShowActivated = false;
            // Picks the monitor holding the owner so the fit test uses that screen's working area,
            // not the primary screen.
            // Window coordinates are device-independent while the screen works in pixels, so they
            // are scaled to device pixels for the monitor lookup.
            System.Windows.Media.Matrix toDevice = PresentationSource.FromVisual(liveDataWindow.Owner).CompositionTarget.TransformToDevice;
            System.Drawing.Rectangle screenDimensions = System.Windows.Forms.Screen.FromRectangle(new System.Drawing.Rectangle(new System.Drawing.Point((int)(liveDataWindow.Owner.Left * toDevice.M11), (int)(liveDataWindow.Owner.Top * toDevice.M22)), new System.Drawing.Size((int)(liveDataWindow.Owner.ActualWidth * toDevice.M11), (int)(liveDataWindow.Owner.ActualHeight * toDevice.M22)))).WorkingArea;
            liveDataWindow.Left = liveDataWindow.Owner.Left - borderWidth;
            // For example, with owner Top 100, ActualHeight 500 and border 1, the ideal top is
            // 601. A live window 300 high ends at 901, which must not pass the working-area bottom
            // converted back to device-independent units (for example 1040 pixels / 1.0).
            double canIdealOnBottom = liveDataWindow.Owner.Top + liveDataWindow.Owner.ActualHeight + borderWidth;
            if(canIdealOnBottom + liveDataWindow.Height <= screenDimensions.Bottom / toDevice.M22)
            {
                liveDataWindow.Top = canIdealOnBottom;
            }
            else
            {
                // Put it on the top
                liveDataWindow.Top = liveDataWindow.Owner.Top - liveDataWindow.Height - borderWidth;
            }

            liveDataWindow.Show();
        }

        private void OnLiveDataWindowClosing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            Window window = sender as Window;
            if(window == null)
            {
                return;
            }

            window.WindowState = WindowState.Normal;
            // The close is cancelled, and the hide is queued on the dispatcher, so it runs after
            // this Closing handler has returned.
            this.Dispatcher.BeginInvoke(new Action(() => window.Hide()), System.Windows.Threading.DispatcherPriority.Loaded);
            e.Cancel = true;
        }

        private void TextBox_TextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e)
        {
            var textBox = sender as TextBox;
            if(textBox != null)
            {
                int selectionStart = textBox.SelectionStart;
                string text = textBox.Text;
                // For example, "Wheel [FL] speed" becomes "Wheel_(FL)_speed".
                text = text.Replace(' ', '_');
                text = text.Replace('[', '(');
                text = text.Replace(']', ')');
                // A MaxLength of 0 means no limit, so text is trimmed only when a positive limit
                // is exceeded.
                if(textBox.MaxLength > 0 && text.Length > textBox.MaxLength)
                {
                    text = text.Remove(textBox.MaxLength);
                }

                // Assigning Text raises TextChanged again. The second pass finds nothing to
                // change, which ends the recursion.
                if(!string.Equals(textBox.Text, text))
                {
                    textBox.Text = text;
                }

                // Replacing the text resets the caret, so the position saved before the edit is
                // put back.
                textBox.SelectionStart = selectionStart;
            }
        }
    }
}
