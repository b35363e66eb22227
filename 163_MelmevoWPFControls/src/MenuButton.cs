using System;
using System.Windows;
using Microsoft.Windows.Themes;
using System.Windows.Shapes;

namespace Melmevo.WPF.Controls
{
    // Summary:
    //     Represents a System.Windows.Controls.Primitives.ButtonBase control - acts like
    //     the menu button, but has a dropwdown menu attached.
    [TemplatePart(Name = "ContentPresenter", Type = typeof(System.Windows.Controls.ContentPresenter))]
    [TemplatePart(Name = "DropDownArrow", Type = typeof(System.Windows.Shapes.Path))]
    [TemplatePart(Name = "ButtonChrome", Type = typeof(ButtonChrome))]
    [TemplatePart(Name = "DropDownMenu", Type = typeof(System.Windows.Controls.ContextMenu))]
    public class MenuButton : SplitButton
    {
        #region Construction --------------------------------------------------------------

        /// <summary>
        /// Initializes an instance of the <see cref="MenuButton"/> class.
        /// </summary>
        public MenuButton()
            : base()
        {
            // We need to set the default style to our control type. We use the special convention that
            // each class has a <ClassName>Styles.xaml file which contains all the styling for the corresponding
            // class. We use the fully qualified name of the class on our class to load the corresponding styles.
            Type type = GetType();
            // GetType() already returned MenuButton inside the SplitButton constructor. By this
            // point MenuButtonStyles.xaml has been merged once, and this adds it a second time.
            Uri uri = new Uri(type.Namespace + ";component/" + type.Name + "/" + type.Name + "Styles.xaml", UriKind.Relative);
            ResourceDictionary resourceDictionary = Application.LoadComponent(uri) as ResourceDictionary;

            Resources.MergedDictionaries.Add(resourceDictionary);
        }

        #endregion Construction -----------------------------------------------------------

        #region Overrides -----------------------------------------------------------------

        /// <summary>
        /// Handles the Click event.
        /// </summary>
        protected override void OnClick()
        {
            // The whole button opens the menu. base.OnClick is never called, so Click is not
            // raised and Command does not run.
            ShowDropDownMenu();
        }

        #endregion Overrides --------------------------------------------------------------
    }
}
