using System;
using System.Collections.Generic;
using Melmevo.SatGen.Core;

internal partial class SimulationTimelineViewModel
{
    private IReadOnlyList<PositionAlongRoute> dualAntennaRoutePoints = Array.Empty<PositionAlongRoute>();

    /// <summary>
    /// The positions of a second antenna along the route, which the editors draw in the waypoint layer
    /// (RealTimeEditorBase); empty until they are given.
    /// </summary>
    public IReadOnlyList<PositionAlongRoute> DualAntennaRoutePoints
    {
        get => dualAntennaRoutePoints;
        set
        {
            dualAntennaRoutePoints = value ?? Array.Empty<PositionAlongRoute>();
            OnPropertyChangedUI(nameof(DualAntennaRoutePoints));
        }
    }
}
