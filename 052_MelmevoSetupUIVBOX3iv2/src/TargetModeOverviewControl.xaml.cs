#pragma warning disable CS1591

namespace Melmevo.SetupUI.VBOX3iv2
{
  using System;
  using System.Collections.ObjectModel;
  using System.Text;
  using System.Windows.Data;
  using Melmevo.FileRoutines;
  using Melmevo.VBox.Setup;

  /// <summary>
  /// Converts the Target Mode configuration
  /// </summary>
  internal class TargetModeConfigurationConverter : IMultiValueConverter
  {
    /// <summary>
    /// Convert the values from the binding
    /// </summary>
    /// <param name="values">The values from the maybe-bindings</param>
    /// <param name="targetType">The target type for conversion</param>
    /// <param name="parameter">An optional argument</param>
    /// <param name="culture">The culture information to use to convert the item to</param>
    /// <returns>An object containing information about the Target Mode configuration</returns>
    public object Convert(
        object[] values,
        Type targetType,
        object parameter,
        System.Globalization.CultureInfo culture)
    {
      // targetNumber is 1-based. Target 3 reads vboxTargets[2].
      var targetNumber = default(byte);
      var vboxTargets = default(Collection<VBoxTarget>);
      var lines = default(Collection<(string laneName, LaneDefinition lane)>);
      var sb = new StringBuilder();

      // Expects at least three values: a boxed byte, a VBoxTarget collection and a lane
      // collection. Any type mismatch returns an empty string rather than throwing.
      if ((values[0] is byte b) && ((vboxTargets = values[1] as Collection<VBoxTarget>) != null) && ((lines = values[2] as Collection<(string laneName, LaneDefinition lane)>) != null))
      {
        targetNumber = b;
        // The last line uses Append, so the result has no trailing newline.
        _ = sb
            .AppendLine(VehiclePointsLine())
            .AppendLine(ReferencePointsLine())
            .Append(LinesLine());
      }

      return sb.ToString();

      // Local function definitions to break down code complexity

      string VehiclePointsLine()
      {
        // When targetNumber is past the end of the list, the count shows as 0. With 2 targets and
        // targetNumber 3, the check is 2 > 2, which is false, so 0.
        var vehiclePointsCount = vboxTargets.Count > targetNumber - 1
                                    ? vboxTargets[targetNumber - 1].VehiclePoints.Count
                                    : 0;

        // Exactly one uses the singular resource. Zero and larger counts go through the format
        // string.
        return vehiclePointsCount == 1
                  ? Properties.AdasResources.OneVehiclePointDescription
                  : string.Format(Properties.AdasResources.VehiclePointsDescription, vehiclePointsCount) ?? "";
      }

      string ReferencePointsLine()
      {
        var lineReferencePointsCount = vboxTargets.Count > targetNumber - 1
              ? vboxTargets[targetNumber - 1].LineReferencePoints.Count
              : 0;

        // Same singular/plural rule as the vehicle points.
        return lineReferencePointsCount == 1
                  ? Properties.AdasResources.OneLinePointDescription
                  : string.Format(Properties.AdasResources.LinePointsDescription, lineReferencePointsCount) ?? "";
      }

      // Counts every surveyed line, not just those for the selected target.
      string LinesLine() => lines.Count == 1 ? Properties.AdasResources.OneRoadLine : string.Format(Properties.AdasResources.MultipleRoadLines, lines.Count);
    }

    /// <summary>
    /// Cannot be converted
    /// </summary>
    /// <param name="value">The value that is produced by the binding target.</param>
    /// <param name="targetTypes">The array of types to convert to. The array length indicates the number and types of values that are suggested for the method to return.</param>
    /// <param name="parameter">The converter parameter to use.</param>
    /// <param name="culture">The culture to use in the converter.</param>
    /// <returns>Cannot be converted.</returns>
    public object[] ConvertBack(
        object value,
        Type[] targetTypes,
        object parameter,
        System.Globalization.CultureInfo culture)
    {
      // One-way only; the summary text cannot be turned back into settings.
      throw new NotSupportedException();
    }
  }

  /// <summary>
  /// Converts the Target Mode configuration
  /// </summary>
  internal class TargetModeConfigurationConverter_ : IValueConverter
  {
    /// <summary>
    /// Convert the value from the binding
    /// </summary>
    /// <param name="value">The values from the maybe-bindings</param>
    /// <param name="targetType">The target type for conversion</param>
    /// <param name="parameter">An optional argument</param>
    /// <param name="culture">The culture information to use to convert the item to</param>
    /// <returns>An object containing information about the Target Mode configuration</returns>
    public object Convert(
        object value,
        Type targetType,
        object parameter,
        System.Globalization.CultureInfo culture)
    {
      // Unlike the multi-value converter, TargetNumber is used directly as a 0-based index.
      // TargetNumber 2 reads Targets[2].
      var sb = new StringBuilder();

      // A null or non-Adas value yields an empty string.
      if ((value as Adas) is Adas adas)
      {
        // All three use AppendLine, so this output ends with a newline.
        _ = sb
            .AppendLine(VehiclePointsLine())
            .AppendLine(ReferencePointsLine())
            .AppendLine(LinesLine());
      }

      return sb.ToString();

      // Local function definitions to break down code complexity

      string VehiclePointsLine()
      {
        // With 3 targets and TargetNumber 3, the check is 3 > 3, which is false, so the count is
        // 0.
        var vehiclePointsCount = adas.VBoxTargets.Targets.Count > adas.TargetModeSettings.TargetNumber
                                    ? adas.VBoxTargets.Targets[adas.TargetModeSettings.TargetNumber].VehiclePoints.Count
                                    : 0;

        return vehiclePointsCount == 1
                  ? Properties.AdasResources.OneVehiclePointDescription
                  : string.Format(Properties.AdasResources.VehiclePointsDescription, vehiclePointsCount) ?? "";
      }

      string ReferencePointsLine()
      {
        var lineReferencePointsCount = adas.VBoxTargets.Targets.Count > adas.TargetModeSettings.TargetNumber
              ? adas.VBoxTargets.Targets[adas.TargetModeSettings.TargetNumber].LineReferencePoints.Count
              : 0;

        return lineReferencePointsCount == 1
                  ? Properties.AdasResources.OneLinePointDescription
                  : string.Format(Properties.AdasResources.LinePointsDescription, lineReferencePointsCount) ?? "";
      }

      // Counts all lines in LineSettings, whatever the selected target.
      string LinesLine() => adas.LineSettings.Lines.Count == 1 ? Properties.AdasResources.OneRoadLine : string.Format(Properties.AdasResources.MultipleRoadLines, adas.LineSettings.Lines.Count);
    }

    /// <summary>
    /// Cannot be converted
    /// </summary>
    /// <param name="value">The value that is produced by the binding target.</param>
    /// <param name="targetType">The array of types to convert to. The array length indicates the number and types of values that are suggested for the method to return.</param>
    /// <param name="parameter">The converter parameter to use.</param>
    /// <param name="culture">The culture to use in the converter.</param>
    /// <returns>Cannot be converted.</returns>
    public object ConvertBack(
        object value,
        Type targetType,
        object parameter,
        System.Globalization.CultureInfo culture)
    {
      // One-way only; ConvertBack always throws.
      throw new NotSupportedException();
    }
  }
}
