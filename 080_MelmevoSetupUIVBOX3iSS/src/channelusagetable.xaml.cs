/*
 * Grid that feeds four usage percentages from its data context (logged channels, serial data and
 * two CAN bus usages) through a MaxValueConverter multi-binding into its MaxChannelUsage property,
 * built in code right after the XAML loads.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.ComponentModel;
using Melmevo.WPF.Utilities;

namespace Melmevo.SetupUI.VBOX3iSS
{
  public partial class ChannelUsageTable : Grid
  {
    public ChannelUsageTable()
    {
      InitializeComponent();

      // The paths are relative, so they resolve against the inherited DataContext and re-evaluate
      // whenever it or a source property changes; while the binding cannot produce a value, 0.0 is
      // used.
      MultiBinding maxChannelUsageMultiBinding = new MultiBinding
      {
        Converter = new MaxValueConverter(),
        FallbackValue = 0.0                                                 // Can't use property name 'MaxChannelUsage' because it's not initialised yet
      };

      // The order of these bindings is the order of the values handed to the converter.
      maxChannelUsageMultiBinding.Bindings.Add(new Binding("Module.LogOptions.LogChannelUsagePercent"));
      maxChannelUsageMultiBinding.Bindings.Add(new Binding("Module.LogOptions.SerialDataUsagePercent"));
      maxChannelUsageMultiBinding.Bindings.Add(new Binding("Module.VBoxCan.VciBusUsage"));
      maxChannelUsageMultiBinding.Bindings.Add(new Binding("Module.VBoxCan.MelmevoBusUsage"));

      SetBinding(MaxChannelUsageProperty, maxChannelUsageMultiBinding);
    }

    /// <summary>
    /// Default 0.0 matches the fallback, so the property reads 0 before any data context is
    /// available.
    /// </summary>
    public static readonly DependencyProperty MaxChannelUsageProperty = DependencyProperty.Register("MaxChannelUsage", typeof(double), typeof(ChannelUsageTable),
                                                                                                     new FrameworkPropertyMetadata(0.0, FrameworkPropertyMetadataOptions.None));

    [Description("Maximum value of all channel usage percentages (log, serial, VCI, Melmevo)")]
    [Category("Common")]
    [Browsable(false)]
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    public double MaxChannelUsage
    {
      get { return (double)GetValue(MaxChannelUsageProperty); }
      set { SetValue(MaxChannelUsageProperty, value); }
    }
  }
}
