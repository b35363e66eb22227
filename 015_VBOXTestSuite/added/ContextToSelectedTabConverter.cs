namespace VBOXTestSuite
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Linq;
    using System.Windows.Controls.Ribbon;
    using System.Windows.Data;
    using Melmevo.VBOXTestSuite.PluginBase;

    /// <summary>
    /// Binds the ribbon's selected tab to a plug-in's current layout context: a context gives the
    /// tab made for it, and a chosen tab gives back its context. A context with no tab, or a tab
    /// that stands for no context, leaves the other side as it is.
    /// </summary>
    public class ContextToSelectedTabConverter : IValueConverter
    {
        private readonly Dictionary<LayoutContext, RibbonTab> tabs;

        public ContextToSelectedTabConverter(Dictionary<LayoutContext, RibbonTab> tabs)
        {
            this.tabs = tabs;
        }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value is LayoutContext context && this.tabs.TryGetValue(context, out RibbonTab tab) ? tab : Binding.DoNothing;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var entry = this.tabs.FirstOrDefault(c => ReferenceEquals(c.Value, value));
            return entry.Value != null ? entry.Key : Binding.DoNothing;
        }
    }
}
