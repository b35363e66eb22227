/*
 * Gives the localised Configured or NotConfigured wheel-speed label from two bound values: the
 * configured CAN channels and the channel info list.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows.Data;

using Melmevo.VBox.Setup;
using Melmevo.VBox.Setup.Eeprom;

namespace Melmevo.SetupUI.VBOX3iv2
{
	internal class WheelSpeedConfiguredTextConverter : IMultiValueConverter
	{
		public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
		{
			var configuredChannels = values[0] as System.Collections.Generic.IEnumerable<CanModuleChannel>;
			if (configuredChannels != null)
			{
				var channelInfo = values[1] as System.Collections.Generic.IEnumerable<ChannelInfo_t>;
				if (channelInfo != null)
				{
					if (WheelSpeed.AreWheelSpeedsConfigured(configuredChannels, channelInfo))
					{
						return Properties.Resources.Configured;
					}
				}
			}
			// Null or wrongly typed values fall through here, so the result is never null and
			// defaults to NotConfigured.
			return Properties.Resources.NotConfigured;
		}

		public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
		{
			throw new NotImplementedException();
		}
	}
}
