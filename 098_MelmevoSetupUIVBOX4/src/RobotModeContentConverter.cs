/*
 * Builds the mode-specific content for a robot mode. It expects a RobotMode and a module as the
 * first two binding values. ABD mode gives a new RobotAbdModeControl and robot-vehicle mode gives
 * a new RobotElririxModeControl, each with the module as its DataContext. Every other mode returns
 * null.
 */
using System;
using System.Globalization;
using System.Windows.Controls;
using System.Windows.Data;
using Melmevo.VBox.Setup;

namespace Melmevo.SetupUI.VBOX4
{
    internal class RobotModeContentConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            // Cleared first, so a failed type test or an unhandled mode returns null rather than
            // the previous control.
            CurrentContent = null;
            if (values[0] is RobotMode robotMode && values[1] is IMelmevoModule module)
            {
                switch (robotMode)
                {
                    // Unknown, Adas and any unlisted mode fall through to null content.
                    case RobotMode.Unknown:
                        break;
                    case RobotMode.Abd:
                        // A fresh control is created on every call, so any view state is lost when
                        // the binding re-evaluates.
                        CurrentContent = new RobotAbdModeControl {DataContext = values[1]};
                        break;
                    case RobotMode.Adas:
                        break;
                    case RobotMode.RobotVehicle:
                        CurrentContent = new RobotElririxModeControl { DataContext = values[1] };
                        break;
                    default:
                        break;
                }
            }
            return CurrentContent;
        }

        /// <summary>
        /// This property is static, so every instance of the converter shares it. It only holds the
        /// value produced by the latest Convert call.
        /// </summary>
        private static ContentControl CurrentContent { get; set; }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture) => throw new NotImplementedException();
    }
}
