using Melmevo.DataSource;
using Melmevo.WPF.Controls;
using System.Windows;

namespace Melmevo.VBOXTestSuite.PluginBase.DashBoard
{
    public partial class DefaultGaugeLayout
    {
        /// <summary>A gauge of a channel at a place of the dashboard, showing the value.</summary>
        public DefaultGaugeLayout(MelmevoChannel channel, Point position)
            : this(channel, position, DashboardDataMode.DisplayValue)
        {
        }

        /// <summary>A plug-in's own gauge at a place of the dashboard, showing the value.</summary>
        public DefaultGaugeLayout(string key, Point position)
            : this(key, position, DashboardDataMode.DisplayValue)
        {
        }
    }
}
