namespace VBOXTestSuite
{
    using System;
    using System.Globalization;
    using System.Windows;
    using System.Windows.Controls.Ribbon;
    using System.Windows.Data;
    using System.Windows.Controls;
    using System.Windows.Media;

    /// <summary>
    /// Gives a contextual ribbon tab's header the highlighted style while the plug-in's suggested
    /// layout context (the bound value) is the tab's own context (the converter parameter), and the
    /// ribbon's default header style otherwise.
    /// </summary>
    public class ContextToHeaderStyleConverter : IValueConverter
    {
        private static readonly Style SuggestedHeaderStyle = CreateSuggestedHeaderStyle();

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value != null && value.Equals(parameter) ? SuggestedHeaderStyle : null;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }

        private static Style CreateSuggestedHeaderStyle()
        {
            var style = new Style(typeof(RibbonTabHeader));
            style.Setters.Add(new Setter(Control.FontWeightProperty, FontWeights.Bold));
            style.Setters.Add(new Setter(Control.ForegroundProperty, Brushes.DarkOrange));
            style.Seal();
            return style;
        }
    }
}
