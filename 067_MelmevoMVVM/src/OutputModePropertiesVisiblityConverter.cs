using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using Melmevo.VBox.Setup;

namespace Melmevo.MVVM
{
	/// <summary>
	/// Converts an output mode to the visibility of a property that only applies to some output modes.
	/// </summary>
	public class OutputModePropertiesVisiblityConverter : IValueConverter
	{
		/// <summary>
		/// Converts source values to a value for the binding target.
		/// </summary>
		/// <param name="value">The selected output mode (<see cref="FimDataType"/>).</param>
		/// <param name="targetType">unused</param>
		/// <param name="parameter">The output mode (<see cref="FimDataType"/>) the property belongs to.</param>
		/// <param name="culture">unused</param>
		/// <returns>
		/// <see cref="Visibility.Visible"/> if the property applies to the selected output mode,
		/// otherwise <see cref="Visibility.Collapsed"/>.
		/// </returns>
		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			Visibility visibility = Visibility.Collapsed;
			// UnsetValue arrives while the binding source is not yet resolved; the property stays
			// collapsed until a real mode is known.
			if (value != null && value != DependencyProperty.UnsetValue)
			{
				FimDataType outputMode = (FimDataType)value;
				// The parameter must be a FimDataType; any other type throws here, and a mode with
				// no case below leaves the property collapsed.
				switch ((FimDataType)parameter)
				{
					// Modes form nested groups: a property of DetectBeacon also shows for
					// LongitudinalBrakeDecel and LateralInwardsAcceleration, which in turn include
					// the LongitudinalBrakeDecel properties.
					case FimDataType.DetectBeacon:
						if (outputMode == FimDataType.DetectBeacon || outputMode == FimDataType.LongitudinalBrakeDecel || outputMode == FimDataType.LateralInwardsAcceleration)
						{
							visibility = Visibility.Visible;
						}
						break;
					case FimDataType.LongitudinalBrakeDecel:
						if (outputMode == FimDataType.LongitudinalBrakeDecel || outputMode == FimDataType.LateralInwardsAcceleration)
						{
							visibility = Visibility.Visible;
						}
						break;
					// Likewise LongitudinalAcceleration properties also show under Incrementing,
					// and Incrementing properties under UserDefined.
					case FimDataType.LongitudinalAcceleration:
						if (outputMode == FimDataType.LongitudinalAcceleration || outputMode == FimDataType.Incrementing)
						{
							visibility = Visibility.Visible;
						}
						break;
					case FimDataType.Incrementing:
						if (outputMode == FimDataType.Incrementing || outputMode == FimDataType.UserDefined)
						{
							visibility = Visibility.Visible;
						}
						break;
					case FimDataType.UserDefined:
						if (outputMode == FimDataType.UserDefined)
						{
							visibility = Visibility.Visible;
						}
						break;
				}
			}
			return visibility;
		}

		/// <summary>
		/// Converting back is not supported.
		/// </summary>
		/// <param name="value">unused</param>
		/// <param name="targetType">unused</param>
		/// <param name="parameter">unused</param>
		/// <param name="culture">unused</param>
		/// <returns>unused</returns>
		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			throw new NotSupportedException();
		}
	}
}
