/*
 * WPF binding converter that yields true when any module in a bound IVBoxApiModule collection
 * passes IsDsp03 for its id and unit type.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Melmevo.FileRoutines;
using Melmevo.VBox.Setup;
using System.Windows.Data;



namespace Melmevo.SetupUI.VBOX4
{
    class ModulesContainsDsp03Converter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is IEnumerable<IVBoxApiModule> list)
                return list.Sum(m => m.VbbId.IsDsp03(m.UnitType) ? 1 : 0) > 0;
            return false;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
            => throw new NotSupportedException();
    }
}
