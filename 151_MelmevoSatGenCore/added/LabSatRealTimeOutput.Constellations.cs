using System;
using System.Collections.Generic;
using System.Linq;

namespace Melmevo.SatGen.Core
{
  public partial class LabSatRealTimeOutput
  {
    /// <summary>
    /// The constellations the running simulation sends (those IsConstellationPresent names); none before it starts.
    /// </summary>
    public IReadOnlyList<ConstellationType> EnabledConstellations
      => this.ScenarioSimulation?.VisibleSats?.Keys.ToArray() ?? Array.Empty<ConstellationType>();
  }
}
