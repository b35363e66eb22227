/*
 * Shows a button that opens or closes its own tooltip on each click, with a bindable Text value.
 */
using System.Windows;
using System.Windows.Controls;

namespace Melmevo.SatGen
{
    public partial class ToolTipInfoButton
    {
        #region Fields

        public static readonly DependencyProperty TextProperty = DependencyProperty.Register("Text",
                                                                                             typeof(string),
                                                                                             typeof(ToolTipInfoButton),
                                                                                             new PropertyMetadata());

        #endregion

        #region Constructor

        public ToolTipInfoButton()
        {
            this.InitializeComponent();
        }

        #endregion

        #region Properties

        public string Text
        {
            get { return (string)this.GetValue(TextProperty); }

            set { this.SetValue(TextProperty, value); }
        }

        #endregion

        #region EventHandlers

        /// <summary>
        ///     Called when we click the button.
        /// </summary>
        private void InfoButtonClick(object sender, RoutedEventArgs e)
        {
            // Acts only when the clicked sender is a Button whose ToolTip is a ToolTip object. Any
            // other sender or tooltip content is ignored.
            if (sender is Button button && button.ToolTip is ToolTip tooltip)
            {
                // Toggling IsOpen lets one click show the tooltip and the next click hide it,
                // without hovering.
                tooltip.IsOpen = !tooltip.IsOpen;
            }
        }

        #endregion
    }
}
