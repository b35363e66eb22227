namespace Melmevo.SetupUI.VBOX3i
{
    #region Using Directives

    using System;
    using System.Collections.Generic;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Data;
    using Melmevo.Core;
    using Melmevo.Utilities;
    using Melmevo.VBox.Setup;

    #endregion

    /// <summary>
    ///     Interaction logic for DgpsControl.xaml
    /// </summary>
    public partial class DgpsControl : UserControl
    {
        #region Public Fields

        /// <summary>
        ///     Identifies the ShowHint dependency property.
        /// </summary>
        public static readonly DependencyProperty ShowHintProperty = DependencyProperty.Register("ShowHint", typeof(bool), 
            typeof(DgpsControl), new PropertyMetadata(false));

        #endregion

        #region Constructors and Destructors

        /// <summary>
        ///     Initializes a new instance of the <see cref="DgpsControl" /> class.
        /// </summary>
        public DgpsControl()
        {
            InitializeComponent();
        }

        #endregion

        #region Public Properties

        /// <summary>
        ///     Gets or sets the hint switch.
        /// </summary>
        public bool ShowHint
        {
            // Defaults to false as registered in ShowHintProperty.
            get { return (bool)GetValue(ShowHintProperty); }
            set { SetValue(ShowHintProperty, value); }
        }

        #endregion
    }

    /// <summary>
    /// Converts a dgps mode to the device set text.
    /// </summary>
    internal class DgpsModeHintConverter : IValueConverter
    {
        #region Public Methods and Operators

        /// <summary>
        /// Converts the source value to the target type.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <param name="targetType">The target type.</param>
        /// <param name="parameter">The parameter.</param>
        /// <param name="culture">The culture.</param>
        /// <returns>
        /// The converted value
        /// </returns>
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // A value that is not a DgpsMode, or a mode not listed below, gives an empty hint.
            var returnString = "";

            if (value is DgpsMode)
            {
                switch ((DgpsMode)value)
                {
                    case DgpsMode.None:
                        returnString = Properties.Resources.DgpsNoneHint;
                        break;
                    case DgpsMode.Cmr:
                        returnString = Properties.Resources.DgpsCmrHint;
                        break;
                    case DgpsMode.RtcmV3:
                        returnString = Properties.Resources.DgpsRtcmV3Hint;
                        break;
                    case DgpsMode.MovingBaseBase:
                        returnString = Properties.Resources.DgpsMovingBaseBaseHint;
                        break;
                    case DgpsMode.MovingBaseRover:
                        returnString = Properties.Resources.DgpMovingBaseRoversHint;
                        break;
                    case DgpsMode.Rtcm:
                        returnString = Properties.Resources.DgpsRtcmHint;
                        break;
                    case DgpsMode.Sbas:
                        returnString = Properties.Resources.DgpsSbasHint;
                        break;
                    case DgpsMode.Ntrip:
                        returnString = Properties.Resources.DgpsNtripHint;
                        break;
                }
            }

            return returnString;
        }


        /// <summary>
        /// Converts a value.  
        /// </summary>
        /// <returns>
        /// A converted value.  
        /// </returns>
        /// <param name="value">The value that is produced by the binding target.</param>
        /// <param name="targetType">The type to convert to.</param>
        /// <param name="parameter">The converter parameter to use.</param>
        /// <param name="culture">The culture to use in the converter.</param>
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // One-way binding only, since a hint cannot be turned back into a mode.
            throw new NotImplementedException();
        }

        #endregion
    }

    public class GetGroupNameConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Joins value and parameter as strings, so "Dgps" and "1" give "Dgps1". A null on
            // either side counts as empty, while a non-string makes the cast throw.
            return (string)value + (string)parameter;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }

    /// <summary>
    /// Converter which selects the device information messages required for the given parameter.
    /// </summary>
    [ValueConversion(typeof(IEnumerable<string>), typeof(IEnumerable<string>))]
    internal class ExtractRequiredVboxInformationConverter : IValueConverter
    {
        /// <summary>
        /// Converts the source value to the target type.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <param name="targetType">The target type.</param>
        /// <param name="parameter">The parameter.</param>
        /// <param name="culture">The culture.</param>
        /// <returns>
        /// The selected messages
        /// </returns>
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            var brackets = new List<string>();
            var softwareVersionInBrackets = string.Empty;

            var str = parameter as string;
            // A value that is not an IList gives an empty list, and non-string items are ignored.
            var lst = value as System.Collections.IList;
            if (lst != null)
            {
                foreach (var item in lst)
                {
                    var msg = item as string;
                    if (msg != null)
                    {
                        if (str != null)
                        {
                            // "general" falls through to the filter below.
                            // "engineeringdiagnostics" keeps every line except the software
                            // version and skips the filter with continue. Any other parameter
                            // keeps every line. A null parameter also keeps every line.
                            switch (str)
                            {
                                case "general":
                                    break;
                                case "engineeringdiagnostics":
                                    // In this mode the software version line is dropped entirely,
                                    // not moved to the end, because softwareVersionInBrackets is
                                    // never set on this path.
                                    if (!msg.StartsWith(VBox.Setup.Properties.BaseModulesResources.SoftwareVersion))
                                    {
                                        brackets.Add(msg);
                                    }

                                    continue;
                                default:
                                    {
                                        brackets.Add(msg);
                                        continue;
                                    }
                            }

                            // For "general", only firmware version, serial number, hardware code
                            // and software version lines are kept. The software version is held
                            // back so that it can be appended after the others.
                            if (msg.StartsWith(VBox.Setup.Properties.BaseModulesResources.FirmwareVersion) || 
                                msg.StartsWith(VBox.Setup.Properties.BaseModulesResources.SerialNumber) ||
                                msg.StartsWith(Comms.Serial.Properties.Resources.HardwareCode) ||
                                msg.StartsWith(VBox.Setup.Properties.BaseModulesResources.SoftwareVersion))
                            {
                                if (msg.StartsWith(VBox.Setup.Properties.BaseModulesResources.SoftwareVersion))
                                {
                                    // If several software version lines arrive, only the last one
                                    // is kept.
                                    softwareVersionInBrackets = msg;
                                }
                                else
                                {
                                    brackets.Add(msg);
                                }
                            }
                        }
                        else
                        {
                            brackets.Add(msg);
                        }
                    }
                }
            }

            // The software version is placed last.
            if (!string.IsNullOrWhiteSpace(softwareVersionInBrackets))
            {
                brackets.Add(softwareVersionInBrackets);
            }

            return brackets;
        }

        /// <summary>
        /// Converts a value.  
        /// </summary>
        /// <returns>
        /// A converted value.  
        /// </returns>
        /// <param name="value">The value that is produced by the binding target.</param>
        /// <param name="targetType">The type to convert to.</param>
        /// <param name="parameter">The converter parameter to use.</param>
        /// <param name="culture">The culture to use in the converter.</param>
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }

    /// <summary>
    /// Converter which takes a list of strings and returns a single new line separated string.
    /// </summary>
    [ValueConversion(typeof(IEnumerable<string>), typeof(string))]
    public class StringListToStringConverter : IValueConverter
    {
        /// <summary>
        /// Converts the source value to the target type.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <param name="targetType">The target type.</param>
        /// <param name="parameter">The parameter.</param>
        /// <param name="culture">The culture.</param>
        /// <returns>
        /// New line separated string of all the error messages.
        /// </returns>
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Strings are matched before the general enumerable case because a string is itself
            // enumerable. Swapping the checks would walk each string as characters, and since a
            // character is neither case, every line would be dropped. Nested lists of any depth
            // are flattened in order.
            void AddLinesRecurse(System.Text.StringBuilder builder, System.Collections.IEnumerable list)
            {
                foreach (var item in list)
                {
                    if (item is string itemText)
                    {
                        // A separator goes only between lines, so a single line gives no trailing
                        // line break.
                        if (builder.Length > 0)
                        {
                            builder.AppendLine();
                        }

                        builder.Append(itemText);
                    }
                    else if (item is System.Collections.IEnumerable subList)
                    {
                        AddLinesRecurse(builder, subList);
                    }
                }
            }

            var boundErrors = new System.Text.StringBuilder();
            if (value is System.Collections.IEnumerable valueList)
            {
                AddLinesRecurse(boundErrors, valueList);
            }

            return boundErrors.ToString();
        }

        /// <summary>
        /// Converts a value.  
        /// </summary>
        /// <returns>
        /// A converted value.  
        /// </returns>
        /// <param name="value">The value that is produced by the binding target.</param>
        /// <param name="targetType">The type to convert to.</param>
        /// <param name="parameter">The converter parameter to use.</param>
        /// <param name="culture">The culture to use in the converter.</param>
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Text that is not a string gives null. Otherwise the text is split on CRLF, LF or a
            // lone CR, with CRLF tried first as a single break, so "a\r\nb" gives two items, not
            // three.
            var str = value as string;
            if (str == null)
            {
                return null;
            }

            // Split individual message lines.
            return System.Text.RegularExpressions.Regex.Split(str, "\\r?\\n|\\r");
        }
    }

    class BoolToEnabledDisabledConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Unboxing throws if the value is null or not a bool.
            bool enabled = (bool)value;
            return enabled ? Properties.Resources.DualAntenna_Enabled : Properties.Resources.DualAntenna_Disabled;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }

    class DualAntennaSummaryConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // If any binding has not produced a value yet, an empty summary is shown. The first
            // match returns, so this acts as an "any" check.
            foreach (var i in System.Linq.Enumerable.Where(values, i => i == DependencyProperty.UnsetValue))
            {
                return "";
            }

            List<string> result = new List<string>();

            // Expects a bool, a float and an OrientationMode in positions 0, 1 and 2. Any other
            // type makes the cast throw. Positions 1 and 2 are read only when the antenna is
            // enabled.
            bool antennaEnabled = (bool)values[0];

            result.Add(antennaEnabled ? 
                Melmevo.Core.StringExtensions.FirstLetterToUpperCase(Properties.Resources.DualAntenna_Enabled) : 
                Melmevo.Core.StringExtensions.FirstLetterToUpperCase(Properties.Resources.DualAntenna_Disabled));
            
            if (antennaEnabled)
            {
                // Formatted with three decimals using the current thread culture, not the culture
                // argument. For example, 1.5 gives "1.500m", or "1,500m" where a comma is the
                // decimal separator.
                result.Add(Properties.Resources.Separation.ToLower() + " " + ((float)values[1]).ToString("0.000") + "m");
                result.Add(((OrientationMode)values[2]).LocalisedString().ToLower() + " " + Properties.Resources.Mode.ToLower());
            }

            // Disabled gives one item and a full stop. Enabled gives three items joined by ", "
            // and then a full stop.
            return string.Join(", ", result) + ".";
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
