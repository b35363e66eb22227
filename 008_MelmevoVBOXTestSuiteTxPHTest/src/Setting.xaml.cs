/*
 * Code-behind for a settings control that reveals a hidden advanced group when A is pressed within
 * five seconds of Ctrl, Alt and Shift having each been pressed. Once the control is loaded it
 * hooks the hosting window's PreviewKeyDown. It records the last time each modifier went down and
 * compares those times when A arrives.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
namespace Melmevo.VBOXTestSuite.TxPHTest
{
    /// <summary>
    /// Interaction logic for Setting.xaml
    /// </summary>
    public partial class Setting : UserControl
    {
        public Setting()
        {
            this.InitializeComponent();
            this.Loaded += Setting_Loaded;
        }

        private void Setting_Loaded(object sender, RoutedEventArgs e)
        {
            Window.GetWindow(this).PreviewKeyDown += Setting_KeyDown;
        }

        /// <summary>
        /// These start at the default DateTime, far in the past, so pressing A alone fails the
        /// checks until each modifier has been pressed.
        /// </summary>
        private DateTime controlKeyPressedTime;
        private DateTime altKeyPressedTime;
        private DateTime shiftKeyPressedTime;

        private void Setting_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.LeftCtrl || e.Key == Key.RightCtrl)
            {
                controlKeyPressedTime = DateTime.UtcNow;
            }

            // While Alt is held, WPF reports Key.System with the real key in SystemKey, so both
            // forms are checked.
            if (e.Key == Key.LeftAlt || e.Key == Key.RightAlt
                || (e.Key == Key.System && (e.SystemKey == Key.LeftAlt || e.SystemKey == Key.RightAlt)))
            {
                altKeyPressedTime = DateTime.UtcNow;
            }

            if (e.Key == Key.LeftShift || e.Key == Key.RightShift)
            {
                shiftKeyPressedTime = DateTime.UtcNow;
            }

            // Each modifier needs only a press in the last 5000 ms, in any order, and need not
            // still be held. Once shown, the group is never hidden here.
            if (e.Key == Key.A)
            {
                if ((DateTime.UtcNow - controlKeyPressedTime).TotalMilliseconds <= 5000)
                {
                    if ((DateTime.UtcNow - altKeyPressedTime).TotalMilliseconds <= 5000)
                    {
                        if ((DateTime.UtcNow - shiftKeyPressedTime).TotalMilliseconds <= 5000)
                        {
                            advancedGroup.Visibility = Visibility.Visible;
                        }
                    }
                }
            }
        }
    }
}
