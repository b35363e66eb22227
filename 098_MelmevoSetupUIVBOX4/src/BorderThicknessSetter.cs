/*
 * Attaches a Thickness to an element and, for a Control, copies it onto the Border named "border"
 * in its template when the control loads. It follows the same hook-on-change, apply-on-Loaded
 * pattern as the background setter.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace Melmevo.SetupUI.VBOX4
{
    public class BorderThicknessSetter
    {
        /// <summary>
        /// The change callback runs only when the effective value moves away from this uniform 1.25
        /// default, so an element left at the default, or set explicitly to 1.25, never has its
        /// template border touched.
        /// </summary>
        public static readonly DependencyProperty BorderThicknessProperty =
            DependencyProperty.RegisterAttached(
              "BorderThickness",
              typeof(Thickness),
              typeof(BorderThicknessSetter),
              new UIPropertyMetadata(new Thickness(1.25),
                new PropertyChangedCallback(BorderThicknessChangedCallback)));

        public static Thickness GetBorderThickness(DependencyObject obj)
        {
            return (Thickness)obj.GetValue(BorderThicknessProperty);
        }

        public static void SetBorderThickness(DependencyObject obj, Thickness value)
        {
            obj.SetValue(BorderThicknessProperty, value);
        }

        public static void BorderThicknessChangedCallback(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (!(sender is Control depObj))
                return;

            depObj.Loaded -= Control_Loaded;
            // Unhooking first stops repeated changes from stacking duplicate handlers.
            depObj.Loaded += Control_Loaded;
        }

        private static void Control_Loaded(object sender, EventArgs e)
        {
            if (!(sender is Control depObj) || depObj.Template == null)
                return;

            // Forces the template to build so the named border can be found.
            depObj.ApplyTemplate();
            if (depObj.Template.FindName("border", depObj) is Border border)
            {
                border.BorderThickness = GetBorderThickness(depObj);
            }
        }
    }
}
