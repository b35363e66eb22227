using System;
using System.Globalization;
using System.Windows.Data;
using Melmevo.Comms.Serial.ComPort.ApiProtocol;
using Melmevo.FileRoutines;
using Melmevo.VBox.Setup;
using MelmevoDataFile = Melmevo.FileRoutines.MelmevoDataFile;

namespace Melmevo.SetupUI.VBOX3iv2
{
    /// <summary>
    /// Builds the help text for a module. values[0] must be the module and values[1] a boxed bool.
    /// Anything else gives an empty string.
    /// </summary>
    internal class AvailableToMfdTextConverter : IMultiValueConverter
    {
        #region IMultiValueConverter Members

        /// <summary>
        /// Main method to convert a module and its isSelected boolean to a descriptive text
        /// </summary>
        /// <param name="values">
        /// Expecting index 0 to be the module being displayed and index 1 to be the isSelected boolean
        /// </param>
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            if (values[0] is IVBoxApiModule module && values[1] is Boolean isSelected)
            {
                // The CAN hub is checked first, so it gets its two-line text even if its VbbId
                // counts as external.
                if (module is VBoxApiCanHubModule)
                    return $"{Properties.Resources.ConfigureCanChannelDataToBeLoggedByTheVbox}{System.Environment.NewLine}" +
                        $"{Properties.Resources.EnabledPairedChannelsLoggedAndAvailableToMfd}";
                else if (module.VbbId.IsExternalModule())
                    return Properties.Resources.EnabledPairedChannelsLoggedAndAvailableToMfd;
                switch (module.VbbId)
                {
                    case MelmevoDataFile.VbbFile.RecordId.Eeprom:
                        // The serial-selection note is added only when isSelected is true. The
                        // same applies to the Analogues case.
                        return $"{Properties.Resources.SelectedPairedChannelsAvailableToMfdAllChannelsExceptSerialNumberLogged}" +
                            $"{(isSelected ? $"{System.Environment.NewLine}{Properties.Resources.SerialSelectionDoesNotImpactSelectedChannelLimit}" : "")}";
                    case MelmevoDataFile.VbbFile.RecordId.Analogues:
                        return $"{Properties.Resources.ConfigureAnalogSignalsToBeLoggedByTheVbox}{System.Environment.NewLine}" +
                            $"{Properties.Resources.SelectedPairedChannelsAvailableToMfdAllChannelsLogged}" +
                            $"{(isSelected ? $"{System.Environment.NewLine}{Properties.Resources.SerialSelectionDoesNotImpactSelectedChannelLimit}" : "")}";
                    case MelmevoDataFile.VbbFile.RecordId.CanMatrix:
                        return $"{Properties.Resources.ConfigureCanChannelDataToBeLoggedByTheVbox}{System.Environment.NewLine}" +
                            $"{Properties.Resources.AllConfiguredChannelsLogged}";
                    default:
                        return Properties.Resources.SelectedPairedChannelsAvailableToMfdAllChannelsLogged;
                }
            }
            return "";
        }

        /// <summary>
        /// Not supported
        /// </summary>
        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }

        #endregion
    }

    /// <summary>
    /// Shows the module error indicator.
    /// </summary>
    internal class ModuleErrorVisibilityConverter : IMultiValueConverter
    {
        #region IMultiValueConverter Members

        /// <summary>
        /// Main method to convert a module and its channels to the visibility of the module error indicator
        /// </summary>
        /// <param name="values">
        /// Expecting index 0 to be the module being displayed and index 1 to be its channel collection
        /// </param>
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            // ObservableCollection derives from Collection, so an observable channel list also
            // matches this test.
            if (values[0] is IVBoxApiModule module && values[1] is System.Collections.ObjectModel.Collection<VBoxApiChannelBase> channels)
            {
                if (ModuleHelper.ModuleHasError(module, channels))
                {
                    return System.Windows.Visibility.Visible;
                }
            }
            // Hidden rather than Collapsed, so the indicator keeps its layout space when there is
            // no error.
            return System.Windows.Visibility.Hidden;
        }

        /// <summary>
        /// Not supported
        /// </summary>
        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }

        #endregion
    }
}
