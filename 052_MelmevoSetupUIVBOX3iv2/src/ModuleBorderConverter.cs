/*
 * Computes the border Thickness for one module's row from its position in its group list, the list
 * of groups, whether it is expanded, and an integer level passed as the converter parameter. It
 * starts from left 0, top 1, right 1, bottom 1 and adjusts only top and bottom.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using Melmevo.VBox.Setup;

namespace Melmevo.SetupUI.VBOX3iv2
{
    class ModuleBorderConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            var borderThickness = new Thickness(0, 1, 1, 1);

            // Wrong input types, a module missing from its list, a list missing from the group
            // list, or a parameter that is not a boxed int (a plain XAML string fails) return the
            // default thickness.
            if (values[0] is IVBoxApiModule module && values[1] is List<IVBoxApiModule> list && list.Contains(module) && values[2] is List<List<IVBoxApiModule>> groupList && groupList.Contains(list) && values[3] is bool expanded && parameter is int)
            {
                var level = (int)parameter;
                // Groups whose first module has a VbbId from 80 to 95 inclusive count one level
                // deeper. Example: parameter 3 and a two-module group starting at VbbId 85 give
                // level 4; its collapsed last row gets bottom 2 since 2 < 4, and its first row
                // gets top 2.
                var endsWith = list.Count > 0 && (int)list[0].VbbId >= 80 && ((int)list[0].VbbId <= (int)95);
                if (endsWith)
                {
                    level += 1;
                    var isLast = list.IndexOf(module) == list.Count - 1;
                    if (isLast)
                    {
                        if (expanded || list.Count >= level)
                        {
                            borderThickness.Bottom -= 1;
                        }
                        else if (!expanded && list.Count < level)
                        {
                            borderThickness.Bottom += 1;
                        }                     
                            
                    }

                    var isFirst = list.IndexOf(module) == 0;
                    if (isFirst && level == 4)
                    {
                        borderThickness.Top += 1;
                    }
                    
                }
                else
                {
                    // The last row of the only group, or of any group but the first, gets bottom 0
                    // when collapsed and the group holds at least level modules, otherwise bottom
                    // 2; an expanded last row of the last group gets bottom 0.
                    if ((groupList.Count == 1 || groupList.IndexOf(list) != 0) && list.IndexOf(module) == list.Count - 1)
                    {
                        if (!expanded)
                        {
                            if (list.Count >= level)
                            {
                                borderThickness.Bottom -= 1;
                            }
                            else
                            {
                                borderThickness.Bottom += 1;
                            }                            
                        }
                    }
                    if (groupList.IndexOf(list) == groupList.Count - 1)
                    {
                        if (expanded)
                        {
                            if (list.IndexOf(module) == list.Count - 1)
                            {
                                borderThickness.Bottom -= 1;
                            }
                        }  

                    }
                }
                
                    
            
            }

            return borderThickness;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
