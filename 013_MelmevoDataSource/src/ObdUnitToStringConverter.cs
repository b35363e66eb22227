/*
 * WPF binding converter between unit descriptors and their localised display names. Convert turns
 * one unit tuple into a single string, or an array of tuples into a list of strings, so it can
 * fill both a selected item and a list of choices. ConvertBack maps a chosen display string back
 * to a new tuple pairing the unit with a scale factor. Both directions rely on
 * Core.Extensions.LocalisedString producing the same text for a given unit.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Data;

namespace Melmevo.DataSource
{
    public class ObdUnitToStringConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            string returnValue = "";
            // An unset binding value yields the empty string rather than an exception.
            if (value != DependencyProperty.UnsetValue)
            {
                // A single tuple produces one localised name; only Item1 is used, and the factor
                // in Item2 is ignored.
                if (value is Tuple<ObdUnitTypes, double>)
                {
                    return Core.Extensions.LocalisedString(((Tuple<ObdUnitTypes, double>)value).Item1);
                }
                else
                {
                    // Any value that is not a single tuple must be an array of tuples; another
                    // type fails this cast with InvalidCastException.
                    Tuple<ObdUnitTypes, double>[] units = (Tuple<ObdUnitTypes, double>[])value;
                    List<string> localisedUnits = new List<string>(units.Length);
                    foreach (Tuple<ObdUnitTypes, double> unit in units)
                    {
                        localisedUnits.Add(Core.Extensions.LocalisedString(unit.Item1));
                    }
                    // Names keep the array's order, so index i in the list matches units[i].
                    return localisedUnits;
                }
            }
            return returnValue;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            Tuple<ObdUnitTypes, double> returnValue = null;
            // The value must be a string or null; null and empty input return null without the
            // message box.
            string displayUnits = (string)value;
            // The checks are separate ifs, not else-ifs, so if two units ever localised to the
            // same text, the later check would win. Kilopascal has factor 1.0, and the other
            // pressure factors are built from the shared pressure constants.
            if (displayUnits == Core.Extensions.LocalisedString(ObdUnitTypes.Bar))
                returnValue = new Tuple<ObdUnitTypes, double>(ObdUnitTypes.Bar, PressureConstants.DefaultPsiToBar / PressureConstants.DefaultPsiToKiloPascal);
            if (displayUnits == Core.Extensions.LocalisedString(ObdUnitTypes.CelciusUnit))
                returnValue = new Tuple<ObdUnitTypes, double>(ObdUnitTypes.CelciusUnit, 1.0);
            if (displayUnits == Core.Extensions.LocalisedString(ObdUnitTypes.FarenheitUnit))
                returnValue = new Tuple<ObdUnitTypes, double>(ObdUnitTypes.FarenheitUnit, TemperatureConstants.ConvertFromDefaultTemperatureUnit(1.0, TemperatureUnit.Fahrenheit));
            if (displayUnits == Core.Extensions.LocalisedString(ObdUnitTypes.GramsPerSecond))
                returnValue = new Tuple<ObdUnitTypes, double>(ObdUnitTypes.GramsPerSecond, 1.0);
            if (displayUnits == Core.Extensions.LocalisedString(ObdUnitTypes.KiloPascal))
                returnValue = new Tuple<ObdUnitTypes, double>(ObdUnitTypes.KiloPascal, 1.0);
            if (displayUnits == Core.Extensions.LocalisedString(ObdUnitTypes.Degrees))
                returnValue = new Tuple<ObdUnitTypes, double>(ObdUnitTypes.Degrees, 1.0);
            // One inch of mercury (conventional, 0 degrees Celsius) is 3.386389 kPa.
            if (displayUnits == Core.Extensions.LocalisedString(ObdUnitTypes.InHg))
                returnValue = new Tuple<ObdUnitTypes, double>(ObdUnitTypes.InHg, 1.0 / 3.386389);
            if (displayUnits == Core.Extensions.LocalisedString(ObdUnitTypes.KilometresPerHourUnit))
                returnValue = new Tuple<ObdUnitTypes, double>(ObdUnitTypes.KilometresPerHourUnit, SpeedConstants.DefaultKilometresPerHourToMilesPerHour);
            if (displayUnits == Core.Extensions.LocalisedString(ObdUnitTypes.Percentage))
                returnValue = new Tuple<ObdUnitTypes, double>(ObdUnitTypes.Percentage, 1.0);
            if (displayUnits == Core.Extensions.LocalisedString(ObdUnitTypes.PoundsPerSquareInch))
                returnValue = new Tuple<ObdUnitTypes, double>(ObdUnitTypes.PoundsPerSquareInch, 1.0 / PressureConstants.DefaultPsiToKiloPascal);
            if (displayUnits == Core.Extensions.LocalisedString(ObdUnitTypes.RevolutionsPerMinute))
                returnValue = new Tuple<ObdUnitTypes, double>(ObdUnitTypes.RevolutionsPerMinute, 1.0);
            // Only a non-empty string that matches no unit reaches the message box; the method
            // still returns null afterwards.
            if (returnValue == null && !string.IsNullOrEmpty(displayUnits))
                MessageBox.Show("ObdUnitToStringConverter.ConvertBack() - Unhandled ObdUnitType");
            return returnValue;
        }
    }
}
