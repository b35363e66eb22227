/*
 * Multi-binding converter that computes the Thickness around one module cell in a grid of module
 * groups. It needs the module, a group that contains it, a list of groups that contains that
 * group, a one-row-remaining flag, and an int column count as the parameter. Otherwise it returns
 * the default 0,1,1,1 border. Only the top and bottom edges are changed.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Data;
using Melmevo.FileRoutines.MelmevoDataFile;
using Melmevo.VBox.Setup;

namespace Melmevo.SetupUI.VBOX4
{
    internal class ModuleBorderConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            Thickness border = new Thickness(0, 1, 1, 1);
            if (values[0] is IVBoxApiModule module && values[1] is List<IVBoxApiModule> can2Group && can2Group.Contains(module) && values[2] is List<List<IVBoxApiModule>> can1 && can1.Contains(can2Group)
                && values[3] is bool oneRowRemaining && parameter is int numberOfColumns)
            {
                // This depends on the order of the RecordId enum: a group counts as VCI when its
                // first module's id falls between the two named VCI values.
                bool isVCI = can2Group.Count > 0 && can2Group[0].VbbId >= VbbFile.RecordId.XRange_VCI_1_VCIBaseUnit_Truedata && can2Group[0].VbbId <= VbbFile.RecordId.XRange_VCI_2_xTenOps_RCDAS;
                if (isVCI)
                {
                    // VCI groups are laid out with one extra column. For example, a parameter of 3
                    // becomes 4, which also enables the thicker top edge below.
                    numberOfColumns++;
                    int moduleIndex = can2Group.IndexOf(module);
                    if (moduleIndex == can2Group.Count - 1)
                    {
                        // For the last module, the bottom edge drops to 0 when one row remains or
                        // the group fills the columns, and grows to 2 otherwise.
                        if (oneRowRemaining || can2Group.Count >= numberOfColumns)
                            border.Bottom -= 1;
                        else if (!oneRowRemaining && can2Group.Count < numberOfColumns)
                            border.Bottom += 1;
                    }

                    if (moduleIndex == 0 && numberOfColumns == 4)
                    {
                        border.Top += 1;
                    }
                }
                else
                {
                    if ((can1.Count == 1 || can1.IndexOf(can2Group) != 0) && can2Group.IndexOf(module) == can2Group.Count - 1)
                        if (!oneRowRemaining)
                        {
                            if (can2Group.Count >= numberOfColumns)
                            {
                                border.Bottom -= 1;
                            }
                            else
                                border.Bottom += 1;
                        }
                        
                    // This cannot overlap the block above, which needs oneRowRemaining to be
                    // false. Here the last module of the last group loses its bottom edge.
                    if (can1.IndexOf(can2Group) == can1.Count -  1)
                            if (oneRowRemaining)
                                if (can2Group.IndexOf(module) == can2Group.Count - 1)
                                    border.Bottom -= 1;
                }
            }
            return border;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
