/*
 * A WPF user control for a waypoint marker whose look is driven by dependency properties: size,
 * fill, stroke and text brushes, a marker number, and flags for single-marker, selected and
 * inbound/outbound route indicators. Each property can be set from XAML, styles or bindings. When
 * left unset, each takes its registered default: Large, white fill, black stroke, white text, ID
 * 1, and every flag true.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Melmevo.SatGen;

/// <summary>
/// Interaction logic for WaypointShape.xaml
/// </summary>
public partial class WaypointShape : UserControl
{
    /// <summary>
    /// The string passed to Register must match the wrapper property's name, or XAML and bindings
    /// will not resolve to this property.
    /// </summary>
    public static readonly DependencyProperty SizeProperty = DependencyProperty.Register("Size", typeof(WaypointSize), typeof(WaypointShape), new PropertyMetadata(WaypointSize.Large));

    public static readonly DependencyProperty FillProperty = DependencyProperty.Register("Fill", typeof(Brush), typeof(WaypointShape), new PropertyMetadata(Brushes.White));

    public static readonly DependencyProperty StrokeProperty = DependencyProperty.Register("Stroke", typeof(Brush), typeof(WaypointShape), new PropertyMetadata(Brushes.Black));

    public static readonly DependencyProperty TextColourProperty = DependencyProperty.Register("TextColour", typeof(Brush), typeof(WaypointShape), new PropertyMetadata(Brushes.White));

    /// <summary>
    /// No validation callback is registered, so zero and negative IDs are stored as given.
    /// </summary>
    public static readonly DependencyProperty MarkerIDProperty = DependencyProperty.Register("MarkerID", typeof(int), typeof(WaypointShape), new PropertyMetadata(1));

    public static readonly DependencyProperty IsSingleMarkerProperty = DependencyProperty.Register("IsSingleMarker", typeof(bool), typeof(WaypointShape), new PropertyMetadata(true));

    /// <summary>
    /// Defaults to true, so a newly created shape reports itself as selected until this is set to
    /// false.
    /// </summary>
    public static readonly DependencyProperty IsSelectedProperty = DependencyProperty.Register("IsSelected", typeof(bool), typeof(WaypointShape), new PropertyMetadata(true));

    public static readonly DependencyProperty ShowInboundRouteIndicatorProperty = DependencyProperty.Register("ShowInboundRouteIndicator", typeof(bool), typeof(WaypointShape), new PropertyMetadata(true));

    public static readonly DependencyProperty ShowOutboundRouteIndicatorProperty = DependencyProperty.Register("ShowOutboundRouteIndicator", typeof(bool), typeof(WaypointShape), new PropertyMetadata(true));

    /// <summary>
    /// By declaration order, Medium has the underlying value 0 and Large has 1.
    /// </summary>
    public enum WaypointSize
    {
        Medium,
        Large,
    }

    public WaypointSize Size
    {
        // Keep these wrappers to GetValue and SetValue only. WPF sets the property directly from
        // XAML and bindings without calling the setter, so extra logic placed here would be
        // skipped.
        get => (WaypointSize)GetValue(SizeProperty);
        set => SetValue(SizeProperty, value);
    }

    public Brush Fill
    {
        get => (Brush)GetValue(FillProperty);
        set => SetValue(FillProperty, value);
    }

    public Brush Stroke
    {
        get => (Brush)GetValue(StrokeProperty);
        set => SetValue(StrokeProperty, value);
    }

    public Brush TextColour
    {
        get => (Brush)GetValue(TextColourProperty);
        set => SetValue(TextColourProperty, value);
    }

    public int MarkerID
    {
        get => (int)GetValue(MarkerIDProperty);
        set => SetValue(MarkerIDProperty, value);
    }

    public bool IsSingleMarker
    {
        get => (bool)GetValue(IsSingleMarkerProperty);
        set => SetValue(IsSingleMarkerProperty, value);
    }

    public bool IsSelected
    {
        get => (bool)GetValue(IsSelectedProperty);
        set => SetValue(IsSelectedProperty, value);
    }

    public bool ShowInboundRouteIndicator
    {
        get => (bool)GetValue(ShowInboundRouteIndicatorProperty);
        set => SetValue(ShowInboundRouteIndicatorProperty, value);
    }

    public bool ShowOutboundRouteIndicator
    {
        get => (bool)GetValue(ShowOutboundRouteIndicatorProperty);
        set => SetValue(ShowOutboundRouteIndicatorProperty, value);
    }

    public WaypointShape()
    {
        // Loads the compiled markup, and must run before any named elements from the XAML are
        // used.
        this.InitializeComponent();
    }
}
