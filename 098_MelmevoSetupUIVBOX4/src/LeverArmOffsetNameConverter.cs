/*
 * Turns an ImuLeverArmOffsets into a display label: the localised name for its abbreviation,
 * followed by the abbreviation in brackets. For example, "FL" gives the FrontLeft resource text
 * plus " (FL)". Any other abbreviation, or a value that is not an ImuLeverArmOffsets, yields an
 * empty string rather than null.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using Melmevo.FileRoutines.MelmevoDataFile;
using Melmevo.SetupUI.VBOX4.Properties;
using Melmevo.VBox.Setup;

namespace Melmevo.SetupUI.VBOX4
{
    internal class LeverArmOffsetNameConverter : IValueConverter
    {
        #region IValueConverter

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
			string result = "";
            if (value is ImuLeverArmOffsets imuLeverArmOffsets)
            { 
                // Matching is exact and case-sensitive, so "cog" or "fl" falls through to the
                // empty result.
                switch (imuLeverArmOffsets.Abbreviation)
                {
					case "CoG":
						result = Resources.CentreOfGravity + " (" + imuLeverArmOffsets.Abbreviation + ")";
						break;
					case "FL":
						result = Resources.FrontLeft + " (" + imuLeverArmOffsets.Abbreviation + ")";
						break;
					case "FR":
						result = Resources.FrontRight + " (" + imuLeverArmOffsets.Abbreviation + ")";
						break;
					case "RL":
						result = Resources.RearLeft + " (" + imuLeverArmOffsets.Abbreviation + ")";
						break;
					case "RR":
						result = Resources.RearRight + " (" + imuLeverArmOffsets.Abbreviation + ")";
						break;
				}
            }

            return result;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }

        #endregion
    }
}
