/*
 * Drives a visibility binding from three values: Visible only when the first is true, the second
 * is the pedestrian-subject sub-mode, and the third is a collection that contains the
 * global-target vehicle type.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Data;
using Melmevo.VBox.Setup;

namespace Melmevo.SetupUI.VBOX4
{
    internal class AbdModesRestrictedWithCanHubConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            // The binding must supply at least three values. A missing, null or differently typed
            // value fails its pattern test, so the result is Collapsed.
            if (values[0] is bool systemHasNoRtk && systemHasNoRtk && values[1] is RobotSubMode robotSubMode && robotSubMode == RobotSubMode.PedestrianSubject &&
                values[2] is IEnumerable<RobotVehicleType> vhicleTypes && vhicleTypes.Contains(RobotVehicleType.GlobalTarget))
            {
                return Visibility.Visible;
            }
            return Visibility.Collapsed;
        }

        /// <summary>
        /// One-way converter only.
        /// </summary>
        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture) => throw new NotImplementedException();
    }
}
