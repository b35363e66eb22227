/*
 * Colours and annotates a CAN identifier entry by whether another enabled signal in the module
 * already uses the same identifier and frame format. Both multi-value converters expect five bound
 * values in this order: the edited signal, its uint identifier, its extended flag, its enabled
 * flag and the module view model. Both call IsIdentifierInUse, so the colour and the tooltip
 * always agree. A third converter chooses the hexadecimal format string used to display an
 * identifier.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows.Data;
using System.Windows.Media;

namespace Melmevo.SetupUI.VBOX3iv2
{
    internal class CanIdForegroundConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            if (values[0] is object canId
            && values[1] is uint identifier
            && values[2] is bool isExtended
            && values[3] is bool isEnabled
            && values[4] is Melmevo.VBox.Setup.ViewModel module)
            {
                var errors = IsIdentifierInUse(module, canId, identifier, isExtended, isEnabled);
                // Black means no clash; red means at least one group holds the same identifier.
                return errors == null ? Brushes.Black : Brushes.Red;
            }

            // Green is returned when any bound value is missing or has another type, for example
            // UnsetValue while a binding is still resolving.
            return Brushes.Green;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Returns one label per group with a clash, or null rather than an empty list when there
        /// is none, so callers test for null. A disabled signal never clashes. A candidate counts
        /// only if it is not the edited signal itself, is in use, and matches both the identifier
        /// and the extended flag, so 0x100 standard and 0x100 extended do not clash.
        /// </summary>
        internal static List<string> IsIdentifierInUse(Melmevo.VBox.Setup.ViewModel module, object canSignal, uint identifier, bool isExtended, bool isEnabled)
        {
            var groups = new List<string>();
            if (isEnabled)
            {
                foreach (var channel in module.CanPassThrough.Channels.Where(c => !c.Equals(canSignal) && c.IsInUse && c.Identifier == identifier && c.IsExtended == isExtended))
                {
                    groups.Add(Properties.Resources.CanPassThrough);
                    // Breaking after the first hit reports each group once, however many of its
                    // channels match.
                    break;
                }

                foreach (var channel in ((Melmevo.VBox.Setup.SpeedSensorModule)module).VBoxCan.Output.Where(c => !c.Equals(canSignal) && c.IsInUse && c.Identifier == identifier && c.IsExtended == isExtended))
                {
                    groups.Add(Properties.Resources.TransmittedIdentifiers);
                    break;
                }

                // ADAS output is checked group by group, so each clashing group gets its own entry
                // labelled with its name.
                foreach (var group in module.Adas.CanOutputV2)
                {
                    foreach (var channel in group.Messages.Where(c => !c.Equals(canSignal) && c.IsInUse && c.Identifier == identifier && c.IsExtended == isExtended))
                    {
                        groups.Add(Properties.Resources.TransmittedAdasIdentifiers + " : " + group.Name);
                        break;
                    }
                }

                // The IMU output collection may be null, and is then skipped.
                if (module.ImuCanOutput != null)
                {
                    foreach (var channel in module.ImuCanOutput.Where(c => !c.Equals(canSignal) && c.IsInUse && c.Identifier == identifier && c.IsExtended == isExtended))
                    {
                        groups.Add($"{Properties.Resources.TransmittedImuIdentifiers}");
                        break;
                    }
                }
            }

            return groups.Count > 0 ? groups : null;
        }
    }

    internal class CanIdToolTipConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            if (values[0] is object canId
            && values[1] is uint identifier
            && values[2] is bool isExtended
            && values[3] is bool isEnabled
            && values[4] is Melmevo.VBox.Setup.ViewModel module)
            {
                var errors = CanIdForegroundConverter.IsIdentifierInUse(module, canId, identifier, isExtended, isEnabled);
                return errors == null ? null : Properties.Resources.IdentifierInUseInFollowingGroups + Environment.NewLine + string.Join(Environment.NewLine, errors);
            }

            return null;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }

    internal class CanIdToFormatConverter : IValueConverter
    {
        /// <summary>
        /// X8 pads to eight hex digits, enough for any 29-bit value; X3 pads to three, enough for
        /// an 11-bit value, so 0x7FF shows as 7FF.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) => (bool)value ? "X8" : "X3";

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
