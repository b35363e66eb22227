/*
 * Joins groups of GPS info lines into one text block for a multi-binding, writing one string per
 * line. values[0] may hold engine numbers and values[1] holds the groups; items that aren't string
 * sequences are skipped. With several groups, a blank line separates them, and each group is
 * headed by the engine number at its index, converted by GlobalisedEnumConverter, when that index
 * exists. ConvertBack throws.
 */
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Windows.Data;
using Melmevo.Comms.Serial;
using Melmevo.Core;

namespace Melmevo.SetupUI.VB05_100SPS
{
	internal class GpsInfosToStringConverter : IMultiValueConverter
	{
		public object Convert(object[] values, System.Type targetType, object parameter, CultureInfo culture)
		{
			// Fewer than two values, or a second value that isn't enumerable, gives an empty
			// string.
			if (values == null ||
				values.Length < 2 ||
				!(values[1] is IEnumerable))
			{
				return string.Empty;
			}

			IEnumerable<GpsEngineNumber> engineNumbers = values[0] as IEnumerable<GpsEngineNumber>;
			IEnumerable<IEnumerable<string>> gpsInfoLines = (values[1] as IEnumerable).OfType<IEnumerable<string>>();
			StringBuilder builder = new StringBuilder();
			// A single group gets no engine heading.
			if (gpsInfoLines.Count() == 1)
			{
				AddLines(builder, gpsInfoLines.First());
			}
			else
			{
				for (int i = 0; i < (gpsInfoLines.OfType<IEnumerable>().Count()); i++)
				{
					if (i > 0)
					{
						builder.AppendLine();
					}

					if ((engineNumbers != null) && (engineNumbers.Count() > i))
					{
						string engineNumberString = GlobalisedEnumConverter.ConvertToString(engineNumbers.ElementAt(i));
						builder.AppendLine(engineNumberString);
					}

					AddLines(builder, gpsInfoLines.ElementAt(i));
				}
			}
			return builder.ToString();
		}

		private void AddLines(StringBuilder builder, IEnumerable<string> lines)
		{
			foreach (string item in lines)
			{
				builder.AppendLine(item);
			}
		}

		public object[] ConvertBack(object value, System.Type[] targetTypes, object parameter, CultureInfo culture)
		{
			throw new System.NotImplementedException();
		}
	}

}
