/*
 * Shows either the file name or the directory of a bound RecentFile, chosen by the converter
 * parameter "filename" or "filepath".
 */
using System;
using System.IO;
using System.Windows.Data;
using Melmevo.VBox.Setup;

namespace Melmevo.SetupUI.VBOX3iv2
{
    internal class FileNameConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            String name = null;

            RecentFile recentFileInfo;
            string fileDetail;
            // If the value is not a RecentFile or the parameter is not a string, null is returned
            // without checking the parameter.
            if ((recentFileInfo = value as RecentFile) != null && (fileDetail = parameter as string) != null)
            {

                switch (fileDetail)
                {
                    case "filename":
                        name = Path.GetFileName(recentFileInfo.FileName);
                        break;
                    case "filepath":
                        name = Path.GetDirectoryName(recentFileInfo.FileName);
                        break;
                    default:
                        // Any other parameter string throws, surfacing a wrong binding parameter.
                        throw new ArgumentException("invalid parameter");
                }
            }

            return name;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
