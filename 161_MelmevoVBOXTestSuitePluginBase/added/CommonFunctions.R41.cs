using System;
using Melmevo.DataSource;

namespace Melmevo.VBOXTestSuite.PluginBase
{
    public partial class CommonFunctions
    {
        /// <summary>
        /// The value in the user's unit, formatted to the decimal places set for its quantity either
        /// on the entire value (rounded, as the other form gives it) or only on its front part (the
        /// digits past those places cut off), so that a caller can see where rounding went up (the
        /// R41 test's smallest start line offset).
        /// </summary>
        public double ConvertToUserUnit(double valueInBaseUnit, ParameterUnitType unitType, bool useNumberFormattingOnEntire, bool noRound = false)
        {
            if (useNumberFormattingOnEntire || noRound)
            {
                return ConvertToUserUnit(valueInBaseUnit, unitType, noRound);
            }

            double exact = ConvertToUserUnit(valueInBaseUnit, unitType, true);
            int decimalPlaces;
            switch (unitType)
            {
                case ParameterUnitType.Speed: decimalPlaces = FormatOptions.Instance.Speed.DecimalPlaces; break;
                case ParameterUnitType.Distance: decimalPlaces = FormatOptions.Instance.Distance.DecimalPlaces; break;
                case ParameterUnitType.Angle: decimalPlaces = FormatOptions.Instance.Angle.DecimalPlaces; break;
                case ParameterUnitType.Acceleration: decimalPlaces = FormatOptions.Instance.Acceleration.DecimalPlaces; break;
                case ParameterUnitType.Pressure: decimalPlaces = FormatOptions.Instance.Pressure.DecimalPlaces; break;
                case ParameterUnitType.Temperature: decimalPlaces = FormatOptions.Instance.Temperature.DecimalPlaces; break;
                case ParameterUnitType.Mass: decimalPlaces = FormatOptions.Instance.Mass.DecimalPlaces; break;
                case ParameterUnitType.Sound: decimalPlaces = FormatOptions.Instance.Sound.DecimalPlaces; break;
                default: decimalPlaces = FormatOptions.Instance.Can.DecimalPlaces; break;
            }

            double factor = Math.Pow(10, decimalPlaces);
            return Math.Truncate(exact * factor) / factor;
        }
    }
}
