/*
 * Filters a list of channel pairs for display. A pair is kept when it is configured OK. A pair
 * that is not configured OK is also kept when three things hold: the list's first pair that has a
 * channel holds a CAN02 channel, the module is found, and every earlier pair has both channels
 * configured OK or absent. The result is a lazy LINQ sequence, and the converter gives null when
 * the two inputs are not a pair list and a bool.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows.Data;
using Melmevo.VBox;
using Melmevo.VBox.Setup;

namespace Melmevo.SetupUI.VBOX3iv2
{
    class AvailablePairedChannelsConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            if (values[0] is IList<VBoxApiChannelPair> pairs &&
                values[1] is bool notFound)
            {
                // Example with pairs [ok, ok, bad, bad] on a found CAN02 module: the third pair is
                // kept because both earlier pairs count 0, and the fourth is dropped because the
                // third counts 1.
                return pairs.Where(p => p.IsConfiguredOk
                    || (IsCan02(pairs)
                        && !notFound
                        && NoEarlierChannelsAvailable(pairs, pairs.IndexOf(p))));      
            }
            return null;
        }
        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }

        private bool NoEarlierChannelsAvailable(IList<VBoxApiChannelPair> channelPairs, int index)
        {
            // Counts earlier pairs that have a channel not configured OK, where a missing channel
            // counts as OK, and passes only when that count is zero; index 0 passes at once.
            return index == 0 || channelPairs.Take(index).Sum(cp => ((cp.Channel1?.IsConfiguredOk ?? true)
                          && (cp.Channel2?.IsConfiguredOk ?? true)) ? 0 : 1) == 0;
        }

        private bool IsCan02(IList<VBoxApiChannelPair> pairs)
        {
            // Only the first pair holding any channel decides the type, so a CAN02 channel later
            // in the list is not seen.
            var pair = pairs.FirstOrDefault(p => p.Channel1 != null || p.Channel2 != null);
            return pair != null && (pair.Channel1 is VBoxApiCan02Channel || pair.Channel2 is VBoxApiCan02Channel);
        }
    }
}
