/*
 * Attaches a Color to an element and, for a Control, paints a Border named "border" in its
 * template with it once the control loads. Setting the value only hooks Loaded; the handler
 * applies the template, finds the part and assigns a brush. A value set after loading reaches the
 * border only the next time Loaded fires.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Melmevo.SetupUI.VBOX4
{
    public class BorderBackgroundSetter
    {
        // Using a DependencyProperty as the backing store
        public static readonly DependencyProperty BorderBackgroundProperty =
            DependencyProperty.RegisterAttached(
              "Background",
              typeof(Color),
              typeof(BorderBackgroundSetter),
              new UIPropertyMetadata(
                new PropertyChangedCallback(BorderBackgroundChangedCallback)));


        public static Color GetBorderBackground(DependencyObject obj)
        {
            return (Color)obj.GetValue(BorderBackgroundProperty);
        }

        public static void SetBorderBackground(DependencyObject obj, Color value)
        {
            obj.SetValue(BorderBackgroundProperty, value);
        }

        public static void BorderBackgroundChangedCallback(
            object sender, DependencyPropertyChangedEventArgs e)
        {
            if (!(sender is Control depObj))
                return;

            // Removing before adding keeps one handler however often the value changes; removing a
            // handler that is not attached does nothing.
            depObj.Loaded -= Control_Loaded;
            depObj.Loaded += Control_Loaded;
        }

        private static void Control_Loaded(object sender, EventArgs e)
        {
            if (!(sender is Control depObj) || depObj.Template == null)
                return;

            // Template children do not exist until the template is applied, so FindName would
            // return null before this call.
            depObj.ApplyTemplate();
            if (depObj.Template.FindName("border", depObj) is Border border)
            {
                // Reads the attached value as it stands at load time and wraps it in a new brush
                // on every load.
                border.Background = new SolidColorBrush(GetBorderBackground(depObj));
            }
        }
    }
}
