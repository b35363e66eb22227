/*
 * Gives read-only views of the constellations, the signals with their levels, and the visible
 * satellites grouped by constellation.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Melmevo.Gnss;
using Melmevo.Gnss.SatGen;

namespace Melmevo.SatGen.Core
{
    /// <summary>
    /// Interface for the satelltes output
    /// </summary>
    public interface ISatellitesOutput
    {
        IReadOnlyList<Constellation> GetConstellations();

        (IReadOnlyList<Signal> Signals ,ReadOnlyDictionary<SignalType, double[]> Levels) GetSignalsAndLevels();

        ReadOnlyDictionary<ConstellationType, IReadOnlyList<Satellite>> GetVisibleSatellites();
    }
}
