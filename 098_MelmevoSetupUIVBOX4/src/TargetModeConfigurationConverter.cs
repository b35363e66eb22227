/*
 * Builds a four-line text summary for a multi-binding. It reports the vehicle point and
 * reference-line point counts of one target, picked by a one-based target number, and the counts
 * of solid and dashed lanes. Each count uses a singular resource string when it is 1 and a
 * formatted plural string otherwise. Converting back is not supported.
 */
using System;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Windows.Data;
using Melmevo.FileRoutines;
using Melmevo.SetupUI.VBOX4.Properties;
using Melmevo.VBox.Setup;

namespace Melmevo.SetupUI.VBOX4
{
    internal class TargetModeConfigurationConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            var sb = new StringBuilder();

            // If any bound value is missing or has another type, nothing is appended and an empty
            // string is returned.
            if (values[0] is byte targetNumber
                && values[1] is Collection<VBoxTarget> vboxTargets
                && values[2] is Collection<ValueTuple<string, LaneDefinition>> lines)
            {
                // The target number is one-based, so 2 reads index 1 when at least two targets
                // exist; with fewer targets the count falls back to 0.
                var vehiclePoints = vboxTargets.Count > targetNumber - 1 ? vboxTargets[targetNumber - 1].VehiclePoints.Count : 0;
                var vehiclePointsDescription = vehiclePoints is 1 ? AdasResources.OneVehiclePointDescription : string.Format(AdasResources.VehiclePointsDescription, vehiclePoints);

                var referenceLinePoints = vboxTargets.Count > targetNumber - 1 ? vboxTargets[targetNumber - 1].LineReferencePoints.Count : 0;
                var referenceLinePointsDescription = referenceLinePoints is 1 ? AdasResources.OneLinePointDescription : string.Format(AdasResources.LinePointsDescription, referenceLinePoints);

                // Solid-line lanes count as road lines and dashed-line lanes below count as
                // circuit lines, while other lane types are counted in neither.
                var roadLines = lines.Where(l => l.Item2.LaneType is LaneDefinition.LaneTypeIndicator.DummyLaneTypeIndicatorIsSolidLine).Count();
                var roadLinesDescription = roadLines is 1 ? AdasResources.OneRoadLine : string.Format(AdasResources.MultipleRoadLines, roadLines);

                var circuitLines = lines.Where(l => l.Item2.LaneType is LaneDefinition.LaneTypeIndicator.DummyLaneTypeIndicatorIsDashedLine).Count();
                var circuitLinesDescription = circuitLines is 1 ? AdasResources.OneCircuitLine : string.Format(AdasResources.MultipleCircuitLines, circuitLines);

                // The last description uses Append, so the text ends without a trailing line
                // break.
                sb.AppendLine(vehiclePointsDescription)
                  .AppendLine(referenceLinePointsDescription)
                  .AppendLine(roadLinesDescription)
                  .Append(circuitLinesDescription);
            }

            return sb.ToString();
        }


        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            // The converter only works one way, from the source values to the display text.
            throw new NotSupportedException();
        }
    }
}
