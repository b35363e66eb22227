/*
 * Style for a ContentControl that centres it vertically and stretches it horizontally, applying
 * each choice both to the control within its parent and to its content inside it.
 */
using System.Windows;
using System.Windows.Controls;

namespace Melmevo.WPF.Controls.CAN.DefaultStyles
{
    internal class DefaultEditorContentControlStyle : Style
    {
        public DefaultEditorContentControlStyle() : base(typeof(ContentControl))
        {
            Setters.Add(new Setter(FrameworkElement.VerticalAlignmentProperty, VerticalAlignment.Center));
            Setters.Add(new Setter(Control.VerticalContentAlignmentProperty, VerticalAlignment.Center));
            Setters.Add(new Setter(FrameworkElement.HorizontalAlignmentProperty, HorizontalAlignment.Stretch));
            Setters.Add(new Setter(Control.HorizontalContentAlignmentProperty, HorizontalAlignment.Stretch));
        }
    }
}
