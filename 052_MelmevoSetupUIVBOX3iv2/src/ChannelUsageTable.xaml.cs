/*
 * Grid whose MaxChannelUsage dependency property stays bound to four usage figures from the data
 * context, combined by MaxValueConverter, so XAML inside the table can bind to a single number.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using Melmevo.WPF.Utilities;

namespace Melmevo.SetupUI.VBOX3iv2
{
    /// <summary>
    /// Interaction logic for ChannelUsageTable.xaml
    /// </summary>
    public partial class ChannelUsageTable : Grid
    {
        public static readonly DependencyProperty MaxChannelUsageProperty =
            DependencyProperty.Register(
                "MaxChannelUsage",
                typeof(double),
                typeof(ChannelUsageTable),
                new FrameworkPropertyMetadata(
                    0.0,
                    FrameworkPropertyMetadataOptions.None));

        public ChannelUsageTable()
        {
            this.InitializeComponent();

            // The paths have no explicit source, so they resolve against the table's DataContext,
            // which must expose Module with LogOptions and VBoxCan. If no combined value can be
            // produced, FallbackValue keeps the property at 0.0.
            var maxUsageBinding = new MultiBinding
            {
                Converter = new MaxValueConverter(),
                FallbackValue = 0.0
            };
            maxUsageBinding.Bindings.Add(new Binding("Module.LogOptions.LogChannelUsagePercent"));
            maxUsageBinding.Bindings.Add(new Binding("Module.LogOptions.SerialDataUsagePercent"));
            maxUsageBinding.Bindings.Add(new Binding("Module.VBoxCan.VciBusUsage"));
            maxUsageBinding.Bindings.Add(new Binding("Module.VBoxCan.MelmevoBusUsage"));
            // The binding is set in the constructor, so it applies for the table's whole life;
            // assigning MaxChannelUsage a local value would replace it.
            this.SetBinding(MaxChannelUsageProperty, maxUsageBinding);
        }

        [Description("Maximum value of all channel usage percentages (log, serial, VCI, Melmevo)")]
        [Category("Common")]
        [Browsable(false)]
        [DesignerSerializationVisibility(System.ComponentModel.DesignerSerializationVisibility.Hidden)]
        public double MaxChannelUsage
        {
            get
            {
                return (double)this.GetValue(MaxChannelUsageProperty);
            }

            set
            {
                this.SetValue(MaxChannelUsageProperty, value);
            }
        }
    }
}
