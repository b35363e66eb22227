using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Melmevo.SetupUI.VBOX3i
{
    /// <summary>
    /// Attached Properties to set the border thickness of the Set button in the CAN Channels.
    /// </summary>
    public class BorderThicknessSetter
    {
        /// <summary>
        /// DependecncyProperty to hold the border thickness of the set buttons
        /// </summary>
        public static readonly DependencyProperty BorderThicknessProperty =
            DependencyProperty.RegisterAttached("BorderThickness",
                typeof(Thickness),
                typeof(BorderThicknessSetter),
                new UIPropertyMetadata(new Thickness(1.25), BorderThicknessChangedCallback));

        #region Methods

        /// <summary>
        /// Gets the of thickness of the Set buttons border.
        /// </summary>
        /// <param name="obj">The Dependency Object tahat the property has been attached to.</param>
        /// <returns>Returns the Dependency Property as a Thickness object.</returns>
        public static Thickness GetBorderThickness(DependencyObject obj)
        {
            return (Thickness)obj.GetValue(BorderThicknessProperty);
        }

        /// <summary>
        /// Sets the thickness of the Set buttons border.
        /// </summary>
        /// <param name="obj">The Dependency Object tahat the property has been attached to.</param>
        /// <param name="value">The thickness to set.</param>
        public static void SetBorderThickness(DependencyObject obj, Thickness value)
        {
            obj.SetValue(BorderThicknessProperty, value);
        }

        /// <summary>
        /// Called when the thickness of the Set buttons border changes.
        /// </summary>
        /// <param name="sender">The parent Dependency Object.</param>
        /// <param name="e">The <see cref="DependencyPropertyChangedEventArgs" /> instance containing the event data.</param>
        public static void BorderThicknessChangedCallback(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Fires only when the effective value changes, so a control that never sets it, or
            // sets it to 1.25, keeps its template's own thickness. The value reaches the border
            // only on the next Loaded event, so a change made after loading shows only after the
            // control is loaded again.
            Control control = sender as Control;
            // Non-Control targets are ignored because they have no template to search.
            if (control == null)
            {
                return;
            }

            // Remove first in case it is already there
            control.Loaded -= Control_Loaded;

            // Add Loaded event handler
            control.Loaded += Control_Loaded;
        }
        #endregion

        #region Event Handlers

        /// <summary>
        /// Called when the Set buttons have been loaded.
        /// </summary>
        /// <param name="sender">The parent control</param>
        /// <param name="e">Event Arguments</param>
        private static void Control_Loaded(object sender, EventArgs e)
        {
            // Works for control first added at runtime or in XAML
            Control control = sender as Control;
            if (control == null)
            {
                return;
            }

            if (control.Template == null)
            {
                return;
            }

            // Forces the template to build so FindName can see its parts, even if Loaded arrives
            // before the template has been applied.
            control.ApplyTemplate();
            // The template must name its Border "border"; templates without one are left
            // unchanged.
            Border border = control.Template.FindName("border", control) as Border;

            if (border == null)
            {
                return;
            }

            // Writing to the Border in code sets a local value, which takes precedence over
            // template bindings for that property.
            border.BorderThickness = GetBorderThickness(control);
        }

        #endregion
    }

    /// <summary>
    /// Attached Properties to set the border background of the Set button in the CAN Channels.
    /// </summary>
    public class BorderBackgroundSetter
    {
        #region Public Properties

        /// <summary>
        /// DependecncyProperty to hold the border background of the set buttons
        /// </summary>
        public static readonly DependencyProperty BorderBackgroundProperty =
              DependencyProperty.RegisterAttached("Background",
                  typeof(Color),
                  typeof(BorderBackgroundSetter),
                  new UIPropertyMetadata(BorderBackgroundChangedCallback));

        #endregion

        #region Methods

        /// <summary>
        /// Gets the background color of the Set buttons border.
        /// </summary>
        /// <param name="obj">The Dependency Object tahat the property has been attached to.</param>
        /// <returns>Returns the Dependency Property as a Color object.</returns>
        public static Color GetBorderBackground(DependencyObject obj)
        {
            return (Color)obj.GetValue(BorderBackgroundProperty);
        }

        /// <summary>
        /// Sets the background color of the Set buttons border.
        /// </summary>
        /// <param name="obj">The Dependency Object tahat the property has been attached to.</param>
        /// <param name="value">The background color to set.</param>
        public static void SetBorderBackground(DependencyObject obj, Color value)
        {
            obj.SetValue(BorderBackgroundProperty, value);
        }

        /// <summary>
        /// Called when the background color of the Set buttons border changes.
        /// </summary>
        /// <param name="sender">The parent Dependency Object.</param>
        /// <param name="e">The <see cref="DependencyPropertyChangedEventArgs" /> instance containing the event data.</param>
        public static void BorderBackgroundChangedCallback(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Same rule as the thickness setter: the colour is applied only on the control's next
            // Loaded event, not at the moment it is set.
            Control control = sender as Control;
            // Non-Control targets are ignored because they have no template to search.
            if (control == null)
            {
                return;
            }

            // Remove first in case it is already there
            control.Loaded -= Control_Loaded;

            // Add Loaded event handler
            control.Loaded += Control_Loaded;
        }
        #endregion

        #region Event Handlers

        /// <summary>
        /// Called when the Set buttons have been loaded.
        /// </summary>
        /// <param name="sender">The parent control</param>
        /// <param name="e">Event Arguments</param>
        private static void Control_Loaded(object sender, EventArgs e)
        {
            // Works for control first added at runtime or in XAML
            Control control = sender as Control;
            if (control == null)
            {
                return;
            }

            if (control.Template == null)
            {
                return;
            }

            // Builds the template first so the named Border can be found.
            control.ApplyTemplate();
            Border border = control.Template.FindName("border", control) as Border;

            if (border == null)
            {
                return;
            }

            // A new brush is created on every load, so the border never shares a brush instance
            // with another control.
            border.Background = new SolidColorBrush(GetBorderBackground(control));
        }

        #endregion
    }
}
