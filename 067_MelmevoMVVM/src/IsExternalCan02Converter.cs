using Melmevo.FileRoutines.MelmevoDataFile;
using Melmevo.VBox.Setup;
using System;
using System.Windows.Data;

namespace Melmevo.MVVM
{
	/// <summary>
	/// This is a value converter used in the xaml  that converts from a Can module to a bool 
	/// where it is true only if the module is an external can module and the specific case of CAN 02 (VBOXAPI).
	/// </summary>
	[ValueConversion(typeof(CanModule), typeof(bool))]
	public class IsExternalCan02Converter : IValueConverter
	{
		private const int CanModule02UnitType = 35;

		public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			if (value is CanModule can02Module)
			{
				// For a CanModule the unit type is compared directly; only an external module of
				// this type matches.
				return can02Module.UnitType == CanModule02UnitType && !can02Module.IsInternalModule;
			}
			else if (value is VBoxApiCanHubModule)
			{
				return false;
			}
			else if (value is VBoxApiModuleBase apiModule)
			{
				// API modules carry the unit type in the bits above the low byte, so it is shifted
				// down by 8 before comparing.
				return apiModule.UnitType >> 8 == CanModule02UnitType && apiModule.VbbId != VbbFile.RecordId.InternalCan;
			}

			return false;
		}

		public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			throw new NotSupportedException();
		}
	}
}
