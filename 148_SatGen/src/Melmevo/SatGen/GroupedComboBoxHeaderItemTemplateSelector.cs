/*
 * Chooses between two data templates for a grouped combo box. GroupHeaderItem entries get
 * HeaderTemplate, and every other item, including null, gets ItemTemplate.
 */
using System.Windows;
using System.Windows.Controls;

namespace Melmevo.SatGen
{
    public class GroupedComboBoxHeaderItemTemplateSelector : DataTemplateSelector
    {
        private DataTemplate headerTemplate;

        public DataTemplate HeaderTemplate
        {
            get { return headerTemplate; }
            set { headerTemplate = value; }
        }

        private DataTemplate itemTemplate;

        public DataTemplate ItemTemplate
        {
            get { return itemTemplate; }
            set { itemTemplate = value; }
        }

        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            // The is test also accepts types derived from GroupHeaderItem, so those render as
            // headers too.
            if (item is GroupedComboBox.GroupHeaderItem)
            {
                return HeaderTemplate;
            }
            else
            {
                return ItemTemplate;
            }
        }
    }
}
