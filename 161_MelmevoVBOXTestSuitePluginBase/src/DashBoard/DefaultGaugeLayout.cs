/*
 * Describes one dashboard gauge's placement as read-only values: a data source given either as a
 * channel or as a string key, a rectangle for position and size, and a data mode. Each constructor
 * sets exactly one source, so the other source stays null.
 */
using Melmevo.DataSource;
using Melmevo.WPF.Controls;
using System.Windows;

namespace Melmevo.VBOXTestSuite.PluginBase.DashBoard
{
    public partial class DefaultGaugeLayout
    {
        /// <summary>
        /// Set only by the channel constructors; the key constructors leave it null.
        /// </summary>
        private MelmevoChannel channel;
        private string key;
        private Rect positionAndSize;
        private DashboardDataMode mode;

        /// <summary>
        /// Given only a point, the gauge gets a zero-size rectangle; for example, position (40, 20)
        /// becomes a Rect at 40,20 with width 0 and height 0.
        /// </summary>
        public DefaultGaugeLayout(MelmevoChannel channel, Point position, DashboardDataMode mode)
        {
            this.channel = channel;
            this.positionAndSize = new Rect(position, new Size(0, 0));
            this.mode = mode;
        }

        public DefaultGaugeLayout(string key, Point position, DashboardDataMode mode)
        {
            this.key = key;
            this.positionAndSize = new Rect(position, new Size(0, 0));
            this.mode = mode;
        }

        public DefaultGaugeLayout(string key, Rect positionAndSize, DashboardDataMode mode)
        {
            this.key = key;
            this.positionAndSize = positionAndSize;
            this.mode = mode;
        }

        public DefaultGaugeLayout(MelmevoChannel channel, Rect positionAndSize, DashboardDataMode mode)
        {
            this.channel = channel;
            this.positionAndSize = positionAndSize;
            this.mode = mode;
        }
        
        public MelmevoChannel Channel => this.channel;

        /// <summary>
        /// Null when the layout was built from a channel.
        /// </summary>
        public string Key => this.key;

        public Rect PositionAndSize => this.positionAndSize;

        public DashboardDataMode Mode => this.mode;
    }
}
