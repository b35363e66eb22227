/*
 * Turns an ApiLiveDataStatus flag value into multi-line warning text for a WPF binding. Any other
 * input, or a status with all the checked flags set, gives an empty string, and converting back is
 * not supported.
 */
using Melmevo.VBox.Setup;
using System;
using System.Text;
using System.Windows.Data;

using AdasResources = Melmevo.SetupUI.VBOX4.Properties.AdasResources;

namespace Melmevo.SetupUI.VBOX4
{
    class AdasLiveDataWarningConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            var returnString = new StringBuilder();

            if (value is ApiLiveDataStatus flags)
            {
                // A missing link time takes precedence, so only that warning is shown and the RTK
                // fix checks are skipped.
                if (!flags.HasFlag(ApiLiveDataStatus.LinkTimeEstablished))
                {
                    returnString.AppendLine(AdasResources.NoLinkTimeEstablished);
                }
                else if (!flags.HasFlag(ApiLiveDataStatus.SubjectFixed) || !flags.HasFlag(ApiLiveDataStatus.TargetFixed))
                {
                    if (returnString.Length > 0)
                    {
                        returnString.AppendLine();
                    }

                    if (!flags.HasFlag(ApiLiveDataStatus.SubjectFixed))
                    {
                        returnString.AppendLine(AdasResources.SubjectNotRtkFixed);
                    }

                    if (!flags.HasFlag(ApiLiveDataStatus.TargetFixed))
                    {
                        returnString.AppendLine(AdasResources.TargetNotRtkFixed);
                    }

                    // The accuracy note follows whichever fix warnings were added; for example,
                    // with both subject and target unfixed the result has three lines.
                    returnString.AppendLine(AdasResources.DataWillBeLessAccurate);
                }
            }

            // Every line is added with AppendLine, so any non-empty result ends with a line
            // terminator.
            return returnString.ToString();
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
