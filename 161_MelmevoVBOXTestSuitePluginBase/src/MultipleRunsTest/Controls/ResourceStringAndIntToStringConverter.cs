/*
 * Joins a first bound value with a zero-based int index shown one-based; converting back returns
 * UnsetValue for two sources.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace Melmevo.VBOXTestSuite.PluginBase.MultipleRunsTest.Controls;

internal class ResourceStringAndIntToStringConverter : IMultiValueConverter
{
    /// <summary>
    /// A non-int second value yields UnsetValue; for example, "Point" with index 2 gives "Point 3".
    /// </summary>
    public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
                   => values[1] is int index ? $"{values[0]} {index + 1}" : DependencyProperty.UnsetValue;

    public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
                   => new[] { DependencyProperty.UnsetValue, DependencyProperty.UnsetValue };
}
