/*
 * Shows the survey error only when the first binding value is the target vehicle type and the
 * second is a point at exactly (0, 0).
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using Melmevo.VBox.Setup;

namespace Melmevo.SetupUI.VBOX4
{
    internal class AbdPedestrianTargetSurveyErrorVisibleConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            // X and Y are compared exactly, so a point at 0.0001 counts as surveyed. A null point
            // fails the type test and gives Collapsed.
            if (values[0] is RobotVehicleType type && type == RobotVehicleType.Target && values[1] is AdasPoint point && point.X == 0 && point.Y == 0)
            {
                return Visibility.Visible;
            }

            return Visibility.Collapsed;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
