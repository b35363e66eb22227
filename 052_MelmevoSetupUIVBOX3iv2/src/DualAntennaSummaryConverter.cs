/*
 * Builds a one-line summary of the dual antenna settings from four bound values: the enabled flag,
 * the separation as a float in metres, the orientation mode and a flag that hides the separation.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Data;
using Melmevo.Core;
using Melmevo.Utilities;
using Melmevo.VBox.Setup;

namespace Melmevo.SetupUI.VBOX3iv2
{
    internal class DualAntennaSummaryConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            // If any value is still unset the summary is blank, because the casts below would fail
            // on it.
            foreach (var v in values.Where(i => i == DependencyProperty.UnsetValue))
            {
                return string.Empty;
            }

            var sentences = new List<string>();
            var dualAntennaEnabled = (bool)values[0];
            var isSeparationDepthControl = (bool)values[3];

            sentences.Add(dualAntennaEnabled ? StringExtensions.FirstLetterToUpperCase(Properties.Resources.DualAntenna_Enabled) : StringExtensions.FirstLetterToUpperCase(Properties.Resources.DualAntenna_Disabled));
            // When the feature is disabled only the first sentence is used, so the result is just
            // the disabled text and a full stop.
            if (dualAntennaEnabled)
            {
                if (!isSeparationDepthControl)
                {
                    // The separation is shown with three decimals and a metre suffix; for example,
                    // 1.5 becomes 1.500m.
                    sentences.Add($"{StringExtensions.FirstLetterToUpperCase(Properties.Resources.Separation.ToLower())} {((float)values[1]).ToString("0.000")}m");
                }

                sentences.Add($"{StringExtensions.FirstLetterToUpperCase(((OrientationMode)values[2]).LocalisedString(false))} {Properties.Resources.Mode.ToLower()}");
            }

            return $"{string.Join(", ", sentences)}.";
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
