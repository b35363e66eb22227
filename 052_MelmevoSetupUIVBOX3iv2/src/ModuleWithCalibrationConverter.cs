/*
 * Builds the list of modules that support gyro calibration from a module collection and exposes it
 * to XAML through four converters. They give the full list with the IMU first, the list without
 * the IMU, a visibility flag for whether any non-IMU calibratable module exists, and a border
 * thickness that emphasises a module when it is the only one in its list.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using Melmevo.VBox.Setup;

namespace Melmevo.SetupUI.VBOX3iv2
{
    class ModuleWithCalibrationConverter : IValueConverter
    {
        /// <summary>
        /// Keeps only modules that implement IGyroCalibration. The Eeprom module is treated as the
        /// IMU and moved to the front when includeImuAttitude is true, while the others keep their
        /// input order. Modules A, Eeprom, B give Eeprom, A, B, or A, B when the flag is false. An
        /// empty result returns null, not an empty list, and the visibility converter relies on
        /// that.
        /// </summary>
        internal static List<IGyroCalibration> GetModulesThatSupportCalibration(IEnumerable<IVBoxApiModule> modules, bool includeImuAttitude)
        {
            List<IGyroCalibration> externalModulesList = null;
            externalModulesList = new List<IGyroCalibration>();
            IGyroCalibration imu = null;
            foreach (IVBoxApiModule m in modules.Where(m => m is IGyroCalibration))
            {
                if (m.VbbId == FileRoutines.MelmevoDataFile.VbbFile.RecordId.Eeprom)
                {
                    if(includeImuAttitude)
                        imu = (IGyroCalibration)m;
                }
                else
                    externalModulesList.Add((IGyroCalibration)m);
            }
            if (imu != null)
                externalModulesList.Insert(0, imu);
            return externalModulesList.Count > 0 ? externalModulesList : null;
        }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value is IEnumerable<IVBoxApiModule> collection ? GetModulesThatSupportCalibration(collection, true) : null;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }

    class ImuUnitsConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value is IEnumerable<IVBoxApiModule> collection ? ModuleWithCalibrationConverter.GetModulesThatSupportCalibration(collection, false) : null;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }

    class ImuUnitsPresentConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value is IEnumerable<IVBoxApiModule> collection && ModuleWithCalibrationConverter.GetModulesThatSupportCalibration(collection, false) != null ? Visibility.Visible : Visibility.Collapsed;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }

    class GyroBorderConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            Thickness returnValue = new Thickness(1,1,1,1);
            // Both values must be present, because the array is indexed directly. The thickness
            // becomes 2 only when the gyro is in the list and the list holds exactly one entry;
            // otherwise it stays 1.
            if (values[0] is IGyroCalibration gyro &&
                values[1] is List<IGyroCalibration> externalList &&
                externalList.Contains(gyro))
            {
                if (externalList.Count == 1)
                    returnValue = new Thickness(2);
            }
            return returnValue;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
