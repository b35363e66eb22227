/*
 * Turns OBD unit values, held as pairs of a unit and a multiplier, into their localised labels for
 * display, and turns a chosen label back into such a pair. Convert accepts either a single pair or
 * an array of pairs and returns either one label or a list of labels. ConvertBack matches the
 * string against each unit's localised label and builds a new pair with that unit's multiplier.
 * Neither method keeps any state between calls.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using Melmevo.WPF.Utilities;

namespace Melmevo.DataSource
{
    public class ObdUnitToStringConverter : IValueConverter
    {
        #region IValueConverter Members
        /// <summary>
        /// Only Item1 of each pair is used to build the label, so the multiplier in Item2 has no
        /// effect on the displayed text.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            String text = "";

            // When the binding has no value yet, the method falls through and returns an empty
            // string rather than a label.
            if (value != DependencyProperty.UnsetValue)
            {
                if (value is Tuple<ObdUnitTypes, Double>)
                {
                    return ((Tuple<ObdUnitTypes, Double>)value).Item1.LocalisedString();
                }
                else
                {
                    // Any value that is not a single pair must be an array of pairs, or the cast
                    // throws; the list holds one label per element, in array order.
                    Tuple<ObdUnitTypes, Double>[] unitTypes = (Tuple<ObdUnitTypes, Double>[])value;
                    List<string> unitsStr = new List<string>(unitTypes.Length);

                    foreach (Tuple<ObdUnitTypes, Double> unit in unitTypes)
                    {
                        unitsStr.Add(unit.Item1.LocalisedString());
                    }
                    return unitsStr;
                }
            }
            return text;
        }

        /// <summary>
        /// Converts to an ObdUnitType, a multiplier
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            Tuple<ObdUnitTypes, Double> unit = null;
            // The value must be a string or null; any other type makes this cast throw.
            string str = (string)value;

            // These tests are independent ifs rather than an else-if chain, so if two units ever
            // localise to the same text, the last matching test wins.
            if (string.Equals(ObdUnitTypes.Bar.LocalisedString(), str))
            {
                // kPa carries 1.0. Bar carries the ratio of the two psi constants, and mBar
                // carries 1000 times that same ratio, so mBar's multiplier is always exactly 1000
                // times Bar's.
                unit = new Tuple<ObdUnitTypes, Double>(ObdUnitTypes.Bar, PressureConstants.DefaultPsiToBar / PressureConstants.DefaultPsiToKiloPascal);
            }
            if (string.Equals(ObdUnitTypes.DegreesC.LocalisedString(), str))
            {
                unit = new Tuple<ObdUnitTypes, Double>(ObdUnitTypes.DegreesC, 1.0);
            }
            if (string.Equals(ObdUnitTypes.DegreesF.LocalisedString(), str))
            {
                // The Fahrenheit multiplier is whatever the temperature conversion yields for an
                // input of 1.0 in the default unit.
                unit = new Tuple<ObdUnitTypes, Double>(ObdUnitTypes.DegreesF, TemperatureConstants.ConvertFromDefaultTemperatureUnit(1.0, TemperatureUnit.Fahrenheit));
            }
            if (string.Equals(ObdUnitTypes.GramsPerSec.LocalisedString(), str))
            {
                unit = new Tuple<ObdUnitTypes, Double>(ObdUnitTypes.GramsPerSec, 1.0);
            }
            if (string.Equals(ObdUnitTypes.Kmh.LocalisedString(), str))
            {
                unit = new Tuple<ObdUnitTypes, Double>(ObdUnitTypes.Kmh, 1.0);
            }
            if (string.Equals(ObdUnitTypes.kPa.LocalisedString(), str))
            {
                unit = new Tuple<ObdUnitTypes, Double>(ObdUnitTypes.kPa, 1.0);
            }
            if (string.Equals(ObdUnitTypes.mBar.LocalisedString(), str))
            {
                unit = new Tuple<ObdUnitTypes, Double>(ObdUnitTypes.mBar, 1000.0 * PressureConstants.DefaultPsiToBar / PressureConstants.DefaultPsiToKiloPascal);
            }
            if (string.Equals(ObdUnitTypes.Mph.LocalisedString(), str))
            {
                unit = new Tuple<ObdUnitTypes, Double>(ObdUnitTypes.Mph, SpeedConstants.DefaultKilometresPerHourToMilesPerHour);
            }
            if (string.Equals(ObdUnitTypes.Percent.LocalisedString(), str))
            {
                unit = new Tuple<ObdUnitTypes, Double>(ObdUnitTypes.Percent, 1.0);
            }
            if (string.Equals(ObdUnitTypes.Psi.LocalisedString(), str))
            {
                unit = new Tuple<ObdUnitTypes, Double>(ObdUnitTypes.Psi, 1.0 / PressureConstants.DefaultPsiToKiloPascal);
            }
            if (string.Equals(ObdUnitTypes.Rpm.LocalisedString(), str))
            {
                unit = new Tuple<ObdUnitTypes, Double>(ObdUnitTypes.Rpm, 1.0);
            }
            // A null or empty string matches nothing and silently returns null; only an unmatched
            // non-empty label shows the message box, and it still returns null.
            if (unit == null && !string.IsNullOrEmpty(str))
            {
                MessageBox.Show("ObdUnitToStringConverter.ConvertBack() - Unhandled ObdUnitType");
            }
            return unit;
        }
        #endregion
    }
}
