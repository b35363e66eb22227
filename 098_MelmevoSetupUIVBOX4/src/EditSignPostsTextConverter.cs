/*
 * Picks the text for a sign-post button. A list with at least one item gives the Edit resource,
 * and anything else gives the AdasResources.AddSignPosts text. Converting back throws.
 */
using Melmevo.VBox.Setup;
using Melmevo.WPF.Controls;
using System;
using System.Collections;
using System.Globalization;
using System.Windows.Data;
using Melmevo.SetupUI.VBOX4.Properties;

namespace Melmevo.SetupUI.VBOX4
{
    internal class EditSignPostsTextConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var resultString = Resources.Edit;
            // A null value, a value that is not a list, and an empty list all fall through to the
            // add text.
            if (!(value is IList targetList) || targetList.Count <= 0)
            {
                resultString = AdasResources.AddSignPosts;
            }

            return resultString;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
