/*
 * Turns a DgpsMode value into the matching localized hint text from the resources, for display
 * only. Each known mode selects one resource string. Any other value yields an empty string.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using Melmevo.VBox.Setup;

namespace Melmevo.SetupUI.VBOX3iv2
{
    class DgpsModeHintConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Stays empty when the value is not a DgpsMode or the mode has no case below, so the
            // bound text shows nothing rather than failing.
            string returnValue = string.Empty;

            if (value is Melmevo.VBox.Setup.DgpsMode mode)
            {
                switch (mode)
                {
                    case DgpsMode.None: returnValue = Properties.Resources.DgpsNoneHint; break;
                    // Uhf mode is shown with the CMR hint text.
                    case DgpsMode.Uhf: returnValue = Properties.Resources.DgpsCmrHint; break;
                    case DgpsMode.RtcmV3: returnValue = Properties.Resources.DgpsRtcmV3Hint; break;
                    case DgpsMode.MovingBaseBase: returnValue = Properties.Resources.DgpsMovingBaseBaseHint; break;
                    case DgpsMode.MovingBaseRover: returnValue = Properties.Resources.DgpMovingBaseRoversHint; break;
                    case DgpsMode.Rtcm: returnValue = Properties.Resources.DgpsRtcmHint; break;
                    case DgpsMode.Sbas: returnValue = Properties.Resources.DgpsSbasHint; break;
                    case DgpsMode.Ntrip: returnValue = Properties.Resources.DgpsNtripHint; break;
                }
            }

            return returnValue;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // One-way only: a binding that tries to write back throws here.
            throw new NotImplementedException();
        }
    }
}
