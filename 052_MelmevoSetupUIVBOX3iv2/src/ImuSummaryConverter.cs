/*
 * Builds the IMU summary text from six multi-bound values in fixed order: detected-channel text,
 * two flags, configured CAN channels, channel info, and a third flag. The detected text is always
 * the base; extra details are added only when the flags at positions 1 and 2 are both true. A null
 * or non-string detected-channel value makes the result null.
 */
using System;
using System.Windows.Data;
using System.Text;
using Melmevo.VBox.Setup;
using Melmevo.VBox.Setup.Eeprom;

namespace Melmevo.SetupUI.VBOX3iv2
{
    internal class ImuSummaryConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            String detectedChannels = values[0] as String;

            if (detectedChannels != null)
            {
                var summaryText = new StringBuilder();

                if (values[1] is bool && (bool)values[1] == true
                    && values[2] is bool && (bool)values[2] == true)
                {
                    if (values[5] is bool && (bool)values[5] == true)
                    {
                        // With the flag at position 5 also true, full stops become commas and the
                        // RobotBlend label is appended, so "X. Y." becomes "X, Y, " followed by
                        // the label and a full stop.
                        summaryText.Append(detectedChannels.Replace('.', ',') + ' ' + Properties.Resources.RobotBlend + '.');
                    }
                    else
                    {
                        summaryText.Append(detectedChannels);
                    }

                    var configuredChannels = values[3] as System.Collections.Generic.IEnumerable<CanModuleChannel>;
                    if (configuredChannels != null)
                    {
                        var channelInfo = values[4] as System.Collections.Generic.IEnumerable<ChannelInfo_t>;
                        if (channelInfo != null)
                        {
                            // The wheel-speed line starts on a new line and appears only when both
                            // collections have the expected types and the check passes.
                            if (WheelSpeed.AreWheelSpeedsConfigured(configuredChannels, channelInfo))
                            {
                                summaryText.AppendLine();
                                summaryText.Append(Properties.Resources.WheelSpeedInput + " : " + Properties.Resources.Configured + ".");
                            }
                        }
                    }
                }
                else
                {
                    summaryText.Append(detectedChannels);
                }

                return summaryText.ToString();
            }

            return null;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
