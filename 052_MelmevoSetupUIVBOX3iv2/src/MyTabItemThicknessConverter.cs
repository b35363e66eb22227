/*
 * Chooses a tab item's margin or padding from the side the tab strip is docked on; the parameter
 * string says which of the two is wanted.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace Melmevo.SetupUI.VBOX3iv2
{
    class MyTabItemThicknessConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            Thickness result = new Thickness(0);
            // Any case not listed, such as a Top margin, Right or Bottom docking, or an unknown
            // parameter, keeps the zero thickness.
            if (value is Dock dock && parameter is string convertType)
            {
                switch (dock)
                {
                    case Dock.Left:
                        switch (convertType)
                        {
                            case "margin":
                                // The order is left, top, right, bottom, so left-docked tabs get a
                                // 10-unit gap on their right.
                                result = new Thickness(0, 1, 10, 0);
                                break;
                            case "padding":
                                result = new Thickness(6, 10, 6, 10);
                                break;
                        }
                        break;
                    case Dock.Top:
                        switch (convertType)
                        {
                            case "padding":
                                // Top-docked tabs get less vertical padding than left-docked ones:
                                // 2 against 10.
                                result = new Thickness(6, 2, 6, 2);
                                break;
                        }
                        break;
                }
            }

            return result;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
