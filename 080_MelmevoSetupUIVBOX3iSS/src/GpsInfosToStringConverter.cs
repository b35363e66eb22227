/*
 * Multi-binding converter that joins groups of text lines into one newline-separated string,
 * putting each group under its engine's localised name when there is more than one group.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows.Data;
using Melmevo.Comms.Serial;
using Melmevo.Core;

namespace Melmevo.SetupUI.VBOX3iSS
{
  class GpsInfosToStringConverter : IMultiValueConverter
  {
    public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
    {
      // values[1] holds the line groups and is required; values[0] is optional and only supplies
      // headings.
      if (values == null || values.Length < 2 || !(values[1] is IEnumerable))
        return string.Empty;

      var engines = values[0] as IEnumerable<GpsEngineNumber>;
      // Items that are not string sequences are dropped, so the indexes below count only valid
      // groups.
      var linesPerEngine = ((IEnumerable)values[1]).OfType<IEnumerable<string>>();

      StringBuilder builder = new StringBuilder();
      // A single group is printed without heading; zero groups reach the loop, which runs no times
      // and returns an empty string.
      if (linesPerEngine.Count() == 1)                  // Just show the lines as one set
        AddLines(builder, linesPerEngine.First());
      else
      {
        for (var engineIndex = 0; engineIndex < linesPerEngine.OfType<IEnumerable>().Count(); engineIndex++)
        {
          if (engineIndex > 0)
            builder.AppendLine();
          
          // Headings pair with groups by position, e.g. three groups and two engines leave the
          // third group, after its blank separator line, without a name.
          if (engines != null && engines.Count() > engineIndex)
          {
            var enumStr = GlobalisedEnumConverter.ConvertToString(engines.ElementAt(engineIndex));
            builder.AppendLine(enumStr);
          }
          AddLines(builder, linesPerEngine.ElementAt(engineIndex));
        }
      }

      return builder.ToString();
    }

    private void AddLines(StringBuilder builder, IEnumerable<string> lines)
    {
      foreach (var line in lines)
        builder.AppendLine(line);
    }

    public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
    {
      throw new NotImplementedException();
    }
  }
}
