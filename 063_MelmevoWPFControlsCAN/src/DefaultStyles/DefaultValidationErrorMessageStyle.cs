/*
 * Style for a TextBlock whose single setter paints its text with a red foreground brush.
 */
using System.Windows.Controls;
using System.Windows.Media;

namespace Melmevo.WPF.Controls.CAN.DefaultStyles
{
    internal class DefaultValidationErrorMessageStyle : System.Windows.Style
    {
        public DefaultValidationErrorMessageStyle() : base(typeof(TextBlock))
        {
            Setters.Add(new System.Windows.Setter(TextBlock.ForegroundProperty, Brushes.Red));
        }
    }
}
