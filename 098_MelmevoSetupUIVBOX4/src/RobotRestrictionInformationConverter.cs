/*
 * Builds a multi-line message listing the limits on robot selections. The binding values are
 * indexed as follows: 0 is the vehicle types, 1 is the sub-mode, and 2, 3 and 4 are flags. When at
 * least one restriction applies, a heading line goes first. When none applies, the result is null.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Data;
using Melmevo.Core;
using Melmevo.VBox.Setup;

namespace Melmevo.SetupUI.VBOX4
{
    internal class RobotRestrictionInformationConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            var restrictions = new List<string>();
            // The RTK line is added when this flag is false. Its text is formatted with the unit
            // description.
            if (values[2] is bool systemHasNoRtk && !systemHasNoRtk)
                restrictions.Add(string.Format(Properties.Resources.RobotRestrictionNoRtk, View.UnitDescription));

            // The serial IMU line is likewise added when its flag is false.
            if (values[4] is bool systemHasNoSerialImu && !systemHasNoSerialImu)
                restrictions.Add(Properties.Resources.RobotRestrictionNoSerialImu);

            // The CAN hub line needs all three conditions at once: the flag is true, the sub-mode
            // is pedestrian-subject, and the vehicle types include the global target.
            if (values[3] is bool systemHasNoCanHubImu && systemHasNoCanHubImu && values[1] is RobotSubMode robotSubMode 
            && robotSubMode == RobotSubMode.PedestrianSubject && values[0] is IEnumerable<RobotVehicleType> vehicleTypes 
            && vehicleTypes.Contains(RobotVehicleType.GlobalTarget))
            {
                 restrictions.Add(Properties.Resources.RobotRestrictionWithCanHub);
            }

            // The heading is inserted at index 0 after all checks, so it always comes before the
            // restriction lines.
            if (restrictions.Count > 0)
                restrictions.Insert(0, Properties.Resources.RobotSelectionsHaveBeenLimited);
                
            // For example, two restrictions give three lines: the heading and then the two
            // restrictions, joined with the platform newline.
            return restrictions.Count == 0 ? null : string.Join(Environment.NewLine, restrictions);
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture) => throw new NotImplementedException();
    }
}
