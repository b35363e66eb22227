/*
 * Builds the list of lever arm offsets a selector can offer. Convert expects the dual antenna
 * settings at index 0 and the currently bound offset at index 1, and returns null if either value
 * has another type. The list holds the current offset, then each of the five named slip offsets
 * that is neither the current one nor already in the settings' LeverArmOffsets.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows.Data;
using System.Windows.Documents;
using Melmevo.FileRoutines.MelmevoDataFile;
using Melmevo.VBox.Setup;

namespace Melmevo.SetupUI.VBOX4
{
    internal class AvailableLeverArmOffsetsConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            if (values[0] is DualAntennaSettings settings && values[1] is ImuLeverArmOffsets currentOffset)
			{
				// The current offset goes in first and unconditionally, so it stays selectable
				// even when it is also in LeverArmOffsets.
				List<ImuLeverArmOffsets> result = new List<ImuLeverArmOffsets> { currentOffset };

				CheckOffsetValueAndAddIfRequired(settings.CentreOfGravitySlipOffset, settings, ref currentOffset, ref result);
				CheckOffsetValueAndAddIfRequired(settings.FrontLeftSlipOffset, settings, ref currentOffset, ref result);
				CheckOffsetValueAndAddIfRequired(settings.FrontRightSlipOffset, settings, ref currentOffset, ref result);
				CheckOffsetValueAndAddIfRequired(settings.RearLeftSlipOffset, settings, ref currentOffset, ref result);
				CheckOffsetValueAndAddIfRequired(settings.RearRightSlipOffset, settings, ref currentOffset, ref result);

			    return result;
			}

			return null;
        }

		private static void CheckOffsetValueAndAddIfRequired(ImuLeverArmOffsets offsetToCheck, DualAntennaSettings settings, ref ImuLeverArmOffsets currentOffset, ref List<ImuLeverArmOffsets> result)
		{
			// The comparison uses ImuLeverArmOffsets' own equality, so how duplicates are detected
			// depends on that type.
			if (offsetToCheck != currentOffset && !settings.LeverArmOffsets.Contains(offsetToCheck))
				result.Add(offsetToCheck);
		}

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            // Only Convert is used; a two-way binding would throw here.
            throw new NotImplementedException();
        }
    }
}
