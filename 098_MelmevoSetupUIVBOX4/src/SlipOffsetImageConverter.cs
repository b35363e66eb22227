/*
 * Picks the slip offset diagram from whether dual antenna is enabled and from the orientation
 * mode, loading a PNG from the assembly's Images folder through a pack URI. Without the
 * "orientation" parameter it gives SingleAntenna.png, or DualAntennapitch.png or
 * DualAntennaroll.png. With that parameter it gives AntennaOrientationpitch.png or
 * AntennaOrientationroll.png when dual antenna is enabled, and null otherwise.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Media.Imaging;
using Melmevo.VBox.Setup;

namespace Melmevo.SetupUI.VBOX4
{
    internal class SlipOffsetImageConverter : IMultiValueConverter
    {
        #region IMultiValueConverter

        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            if (values[0] is bool dualAntennaEnabled && values[1] is OrientationMode orientation)
            {
				if (parameter is string s && string.Equals(s, "orientation"))
				{
					return dualAntennaEnabled ? BitmapFrame.Create(new Uri($"pack://application:,,,/Melmevo.SetupUI.VBOX4;Component/Images/AntennaOrientation{(dualAntennaEnabled ? (orientation == OrientationMode.Pitch ? "pitch" : "roll") : "")}.png")) : null;
				}

				// Any orientation other than Pitch selects the roll image.
				return BitmapFrame.Create(new Uri($"pack://application:,,,/Melmevo.SetupUI.VBOX4;Component/Images/{(dualAntennaEnabled ? "Dual" : "Single")}Antenna{(dualAntennaEnabled ? (orientation == OrientationMode.Pitch ? "pitch" : "roll") : "")}.png"));
			}

			return null;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }

        #endregion
    }
}
