using System;
using System.Linq;

namespace Melmevo.SatGen.Core;

public abstract partial class BaseOutput
{
	/// <summary>
	/// The number of satellites the output sends at present: those visible in its simulation, all
	/// constellations together. An output with no satellite list, or whose simulation has not started, sends none.
	/// </summary>
	public int TotalSatCount
	{
		get
		{
			if (this is not ISatellitesOutput satellitesOutput)
			{
				return 0;
			}

			try
			{
				return satellitesOutput.GetVisibleSatellites()?.Values.Sum(satellites => satellites.Count) ?? 0;
			}
			catch (NullReferenceException)
			{
				// GetVisibleSatellites throws until the simulation exists.
				return 0;
			}
		}
	}
}
