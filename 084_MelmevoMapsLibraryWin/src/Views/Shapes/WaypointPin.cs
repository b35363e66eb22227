/*
 * Declares a map pin control whose look is set through four dependency properties: Fill, Stroke,
 * CentreFill and IsSingleMarker. The class only registers them and loads its markup. It never
 * reads the values itself, so any effect on the drawing comes from what binds to them.
 */
using System.CodeDom.Compiler;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Melmevo.MapsLibrary.Win.Views.Shapes;

/// <summary>
/// Interaction logic for WaypointPin.xaml.
/// </summary>
public partial class WaypointPin : UserControl
{
    /// <summary>
    /// Defaults are a white body, a black outline and a black centre; as dependency properties,
    /// they can be set per pin by style, binding or code.
    /// </summary>
    public static readonly DependencyProperty FillProperty = DependencyProperty.Register(nameof(Fill), typeof(Brush),
        typeof(WaypointPin), new PropertyMetadata(Brushes.White));

    public static readonly DependencyProperty StrokeProperty = DependencyProperty.Register(nameof(Stroke), typeof(Brush),
        typeof(WaypointPin), new PropertyMetadata(Brushes.Black));

    public static readonly DependencyProperty CentreFillProperty = DependencyProperty.Register(nameof(CentreFill), typeof(Brush),
        typeof(WaypointPin), new PropertyMetadata(Brushes.Black));

    /// <summary>
    /// Defaults to false, and nothing in this class changes it.
    /// </summary>
    public static readonly DependencyProperty IsSingleMarkerProperty = DependencyProperty.Register(nameof(IsSingleMarker), typeof(bool),
        typeof(WaypointPin), new PropertyMetadata(false));

    public WaypointPin()
    {
        this.InitializeComponent();
    }

    public Brush Fill
    {
        get => (Brush)this.GetValue(FillProperty);
        set => this.SetValue(FillProperty, value);
    }

    public Brush Stroke
    {
        get => (Brush)this.GetValue(StrokeProperty);
        set => this.SetValue(StrokeProperty, value);
    }

    public Brush CentreFill
    {
        get => (Brush)this.GetValue(CentreFillProperty);
        set => this.SetValue(CentreFillProperty, value);
    }

    public bool IsSingleMarker
    {
        get => (bool)this.GetValue(IsSingleMarkerProperty);
        set => this.SetValue(IsSingleMarkerProperty, value);
    }
}
