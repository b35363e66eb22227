using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;

namespace Melmevo.Charts;

/// <summary>
/// Represents a collection of Region objects that will be displayed over a Graph.
/// </summary>
public class RegionLayer : ItemsControl
{
    /// <summary>
    /// The DependencyProperty for an Axis.
    /// </summary>
    public static readonly DependencyProperty XAxisProperty;

    /// <summary>
    /// Without the style key override, the control would pick up the plain ItemsControl style
    /// instead of one keyed to RegionLayer.
    /// </summary>
    static RegionLayer()
    {
        // No change callback is registered, so replacing XAxis triggers nothing in this class.
        XAxisProperty = DependencyProperty.Register("XAxis", typeof(Axis), typeof(RegionLayer), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.None));

        FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(RegionLayer), new FrameworkPropertyMetadata(typeof(RegionLayer)));
    }

    /// <summary>
    /// Horizontal axis used by the Graph on which this RegionLayer is displayed.
    /// </summary>
    [System.ComponentModel.Description("Horizontal axis used by the Graph on which this RegionLayer is displayed.")]
    [System.ComponentModel.Category("Common")]
    [System.ComponentModel.Browsable(true)]
    [System.ComponentModel.DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
    public Axis XAxis
    {
        get => (Axis)this.GetValue(XAxisProperty);
        set => this.SetValue(XAxisProperty, value);
    }
}
