/*
 * Maps a tyre class and a temperature difference to a correction coefficient, and a nullable
 * heading in degrees to an eight-point compass label.
 */
using Melmevo.Core;

namespace Melmevo.VBOXTestSuite.R117Test
{
	internal static class TemperatureExtension
	{
		internal static double TemperatureCorrectionCoefficient(this TyreClass tyreClass, double temperatureDifference)
		{
			switch (tyreClass)
			{
				case TyreClass.C1:
					// For C1 the result depends on the sign: zero gives 0, below zero gives -0.03
					// and above zero gives -0.06. C2 is always -0.02.
					if (Maths.Compare(temperatureDifference, 0) == ValueIs.Equal)
					{
						return 0;
					}
					return temperatureDifference < 0 ? -0.03 : -0.06;
				case TyreClass.C2:
					return -0.02;
				default:
					return 0;
			}
		}

		internal static string ToCompassPoint(this double? heading)
		{
			if (heading > 22.5 && heading <= 67.5)
			{
				return "NE";
			}

			if (heading > 67.5 && heading <= 112.5)
			{
				return "E";
			}

			if (heading > 112.5 && heading <= 157.5)
			{
				return "SE";
			}

			if (heading > 125.7 && heading <= 202.5)
			{
				return "S";
			}

			if (heading > 202.5 && heading <= 247.5)
			{
				return "SW";
			}

			if (heading > 247.5 && heading <= 292.5)
			{
				return "W";
			}

			// Any heading outside the ranges above yields N, including null (every lifted
			// comparison is false), values at or below 22.5 and values above 337.5.
			return heading > 292.5 && heading <= 337.5 ? "NW" : "N";
		}
	}
}
