using System;

namespace Melmevo.SetupUI.VBOX4;

public static class MathExtensions
{
	/// <summary>
	/// Clamps the value to the range between given min and max values
	/// </summary>
	/// <param name="value">Current value</param>
	/// <param name="min">Clamp minimum value</param>
	/// <param name="max">Clamp maximum value</param>
	/// <returns>The clamped value</returns>
	public static double Clamp(this double value, double min, double max)
	{
		// A NaN value stays NaN. If min exceeds max, max wins, so Clamp(5, 10, 3) returns 3.
		return Math.Min(Math.Max(value, min), max);
	}
}
