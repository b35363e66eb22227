/*
 * Code-behind for a channel summary control, plus three one-way converters that build expander
 * header text from VBox API modules. SelectedExpander is static, so every instance shares one
 * (record id, serial number) pair, which starts at (RecordId.None, 0). Each converter can append
 * the number of channels that are both being logged and configured OK.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using Melmevo.FileRoutines;
using Melmevo.FileRoutines.MelmevoDataFile;
using Melmevo.VBox.Setup;
using Melmevo.VBox.Setup.Views;
using RecordId = Melmevo.FileRoutines.MelmevoDataFile.VbbFile.RecordId;

namespace Melmevo.SetupUI.VBOX3iv2
{
    /// <summary>
    /// Interaction logic for LoggedChannelsSummaryControl.xaml
    /// </summary>
    public partial class LoggedChannelsSummaryControl : UserControl
    {
        internal static (RecordId ecuId, int moduleSerialNumber) SelectedExpander
        {
            get => selectedExpander;
            set => selectedExpander = value;
        }

        static (RecordId vbbId, int serialNumber) selectedExpander = (RecordId.None, 0);

        public LoggedChannelsSummaryControl()
        {
            InitializeComponent();
        }
    }

    internal class VBoxApiModuleSummaryHeaderConverter : IValueConverter
    {
        public object Convert(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            string header = null;
            if (value is IVBoxApiModule module)
            {
                // Only a boxed bool of true turns the count on; a string parameter, such as plain
                // text written in XAML, leaves it off. With three channels of which two are logged
                // and configured OK, the header becomes the description plus " (2)".
                bool includeCount = parameter is bool ? (bool)parameter : false;
                header = module.VbbId.GetDescription(0) + (includeCount ? $" ({module.Channels.Sum(c => c.IsBeingLogged && c.IsConfiguredOk ? 1 : 0)})" : "");
            }
            return header;
        }

        public object ConvertBack(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }

    internal class UnitTypeGroupSummaryHeaderConverter : IValueConverter
    {
        public object Convert(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value is IEnumerable<IVBoxApiModule> modules)
            {
                bool includeCount = parameter is bool ? (bool)parameter : false;
                string header = includeCount ? $" ({modules.Sum(m => m.Channels.Sum(c => (c.IsBeingLogged && c.IsConfiguredOk) ? 1 : 0))})" : "";
                // The count covers every channel of every module, but the text comes only from the
                // first module, using the high byte of its UnitType as the description argument:
                // UnitType 0x0203 gives 0x02. An empty sequence makes First throw.
                return modules.First().VbbId.GetDescription((byte)(modules.First().UnitType >> 8)) + header;
            }
            else return "UnitTypeGroupSummaryHeaderConverter : Error";
        }

        public object ConvertBack(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }

    internal class UnitTypeModuleSummaryHeaderConverter : IValueConverter
    {
        public object Convert(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            string header = null;
            if (value is IVBoxApiModule module)
            {
                bool includeCount = parameter is bool ? (bool)parameter : false;
                // Produces, for example, "Serial number : 1234 (5)"; input that is not a module
                // returns null.
                header = $"Serial number : {module.SerialNumber}{(includeCount ? $" ({module.Channels.Sum(c => c.IsBeingLogged && c.IsConfiguredOk ? 1 : 0)})" : "")}";
            }
            return header;
        }

        public object ConvertBack(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
