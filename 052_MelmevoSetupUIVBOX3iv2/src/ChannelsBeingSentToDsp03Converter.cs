/*
 * Builds the caption for the channels being sent to a DSP03 as a localised label followed by the
 * current count and the VBox limit. The first value must be a ModuleSetup whose Module is an
 * IVBoxApi, and the second must be an int.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using Melmevo.SetupUI.VBOX3iv2.Properties;
using Melmevo.VBox.Setup;

namespace Melmevo.SetupUI.VBOX3iv2
{
    class ChannelsBeingSentToDsp03Converter : IMultiValueConverter
    {
        /// <summary>
        /// Nests a ModuleSetup (whose Module must be an IVBoxApi) generating a string in the form "{SelectedChannels} (n/N)".
        /// </summary>
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            if ((values[0] is ModuleSetup { Module: IVBoxApi vbox }) && (values[1] is int numChannelsBeingSentToDsp03))
            {
                // Only the exact string "serial" switches to the serial-channel label and the
                // serial limit; any other parameter, or none, uses the channel-pair label and
                // limit.
                if (parameter is string s && string.Equals(s, "serial"))
                {
                    return $"{Resources.SelectedSerialChannels} ({numChannelsBeingSentToDsp03}/{vbox.MaximumNumberOfChannelsThatCanBeSentOverSerial})";
                }
                return $"{Resources.SelectedChannelPairs} ({numChannelsBeingSentToDsp03}/{vbox.MaximumNumberOfChannelPairsThatCanBeSentToDsp03})";
            }
            
            // A failed pattern match on either input gives an empty caption instead of throwing.
            return "";
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
