/*
 * A grid that exposes one figure, MaxChannelUsage, combined from four usage percentages of the
 * data context's module: log channel, serial data, VCI bus and Melmevo bus. The constructor builds
 * a MultiBinding after InitializeComponent and attaches it to the dependency property, so elements
 * in the markup can bind to a single value instead of four separate paths.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using Melmevo.WPF.Utilities;
using Infralution.Localization.Wpf;

namespace Melmevo.SetupUI.VBox
{
    public partial class ChannelUsageTable : Grid
    {
        #region Constructor
        public ChannelUsageTable()
        {
            InitializeComponent();
            MultiBinding maxChannelUsageBinding = new MultiBinding();
            maxChannelUsageBinding.Converter = new MaxValueConverter();
            // Used whenever the binding cannot produce a value, for example while the data context
            // has no Module, so the property reads 0 rather than staying unset.
            maxChannelUsageBinding.FallbackValue = 0.0;
            maxChannelUsageBinding.Bindings.Add(new Binding("Module.LogOptions.LogChannelUsagePercent"));
            maxChannelUsageBinding.Bindings.Add(new Binding("Module.LogOptions.SerialDataUsagePercent"));
            maxChannelUsageBinding.Bindings.Add(new Binding("Module.VBoxCan.VciBusUsage"));
            maxChannelUsageBinding.Bindings.Add(new Binding("Module.VBoxCan.MelmevoBusUsage"));
            SetBinding(MaxChannelUsageProperty, maxChannelUsageBinding);
        }
        #endregion

        #region Properties
        #region Max Channel Usage
        public static readonly DependencyProperty MaxChannelUsageProperty = DependencyProperty.Register("MaxChannelUsage", typeof(double), typeof(ChannelUsageTable), new FrameworkPropertyMetadata(default(double), FrameworkPropertyMetadataOptions.None));
        [Description("Maximum value of all channel usage percentages (log, serial, VCI, Melmevo)")]
        [Category("Common")]
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public double MaxChannelUsage
        {
            get
            {
                return (double)GetValue(MaxChannelUsageProperty);
            }
            set
            {
                SetValue(MaxChannelUsageProperty, value);
            }
        }
        #endregion
        #endregion
    }
}
