namespace Melmevo.WPF.Controls
{
    using System.Windows.Controls;

    /// <summary>
    /// Button with its own default style for showing help
    /// </summary>
    public class HelpButton : Button
    {
        #region Constructors

        /// <summary>
        /// Initializes static members of the <see cref="HelpButton"/> class.
        /// </summary>
        static HelpButton()
        {
            // Points the default style key to this type, so the theme style for HelpButton applies
            // instead of the Button style.
            System.Windows.FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(HelpButton), new System.Windows.FrameworkPropertyMetadata(typeof(HelpButton)));
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="HelpButton"/> class.
        /// </summary>
        public HelpButton()
        {
        }

        #endregion Constructors
    }
}
