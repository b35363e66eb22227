/*
 * Picks the label for the Send-to-MFD option: the Enabled resource for modules whose VbbId counts
 * as external, and the SendToMfd resource for everything else, including null or non-module
 * values.
 */
using Melmevo.VBox.Setup;
using Melmevo.VBox.Setup.Properties;
using Melmevo.FileRoutines;
using System;
using System.Globalization;
using System.Windows.Data;
using Melmevo.SetupUI.VBOX3iv2.Properties;

namespace Melmevo.SetupUI.VBOX3iv2
{
    class SendToMfdTextConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value is VBoxApiModuleBase module && module.VbbId.IsExternalModule() ?
                Resources.Enabled
                : BaseModulesResources.SendToMfd;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
