namespace Melmevo.WPF.Controls
{
    using System.Windows.Controls;
    using System.Windows.Input;

    /// <summary>
    /// This Text Box extends Text Box to allow Xbutton mouse clicks to navigate back and fore within the control rather then for example a browser.
    /// </summary>
    public class TextBoxEx : TextBox
    {
        /// <summary>
        /// Called before the MouseDown event occurs.
        /// </summary>
        /// <param name="e">A MouseButtonEventArgs object that contains data about the MouseButton event.</param>
        protected override void OnMouseDown(MouseButtonEventArgs e)
        {
            base.OnMouseDown(e);
            // Only the side buttons are handled here; after the base handler runs, Handled is set
            // back to false so these clicks keep bubbling to parent elements for back and forward
            // navigation.
            if (e.ChangedButton == MouseButton.XButton1 || e.ChangedButton == MouseButton.XButton2)
            {
                e.Handled = false;
            }
        }

        /// <summary>
        /// Called before the MouseUp event occurs.
        /// </summary>
        /// <param name="e">A MouseButtonEventArgs that contains data about the MouseButton event.</param>
        protected override void OnMouseUp(MouseButtonEventArgs e)
        {
            base.OnMouseUp(e);
            if (e.ChangedButton == MouseButton.XButton1 || e.ChangedButton == MouseButton.XButton2)
            {
                e.Handled = false;
            }
        }
    }
}
