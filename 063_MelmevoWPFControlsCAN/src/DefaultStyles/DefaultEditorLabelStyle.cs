/*
 * Style for a TextBlock whose only setter centres it vertically within its layout slot.
 */
using System.Windows;
using System.Windows.Controls;

namespace Melmevo.WPF.Controls.CAN.DefaultStyles
{
    internal class DefaultEditorLabelStyle : Style
    {
        public DefaultEditorLabelStyle() : base(typeof(TextBlock))
        {
            Setters.Add(new Setter(FrameworkElement.VerticalAlignmentProperty, VerticalAlignment.Center));            
        }
    }
}
