using System.Collections.Generic;
using Melmevo.SessionManager;

namespace Melmevo.VBOXTestSuite.PluginBase;

/// <summary>
/// How the map draws a region over its session's line: from its start to its end time, four
/// pixels wide in the session's trace style, named by its caption.
/// </summary>
public partial class Region
{
    /// <summary>The region's start and end time (null until both are known).</summary>
    public List<double> TimeHeadingIntersectionLoop =>
        StartUtcTime.HasValue && EndUtcTime.HasValue ? new List<double> { (double)StartUtcTime.Value, (double)EndUtcTime.Value } : null;

    /// <summary>The trace style of the region's stretch (null: the plain line).</summary>
    public PositionTraceStyle? RegionStyle { get; set; }

    public double Thickness { get; set; } = 4;

    public string RegionName => Caption;
}
