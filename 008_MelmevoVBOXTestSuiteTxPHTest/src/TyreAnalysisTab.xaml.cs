/*
 * Lets the user sort a tyre list by clicking column headers and open the tyre editor by
 * double-clicking a row. A header click maps the header caption to a property name, picks a
 * direction and re-sorts the list's default collection view. It also moves the arrow header
 * template from the previously sorted column to the clicked one. The last clicked header and
 * direction are kept between clicks, so repeated clicks on the same column toggle the order.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using Melmevo.VBOXTestSuite.TxPHTest.Properties;

namespace Melmevo.VBOXTestSuite.TxPHTest
{
    /// <summary>
    /// Interaction logic for TyreAnalysisTab.xaml
    /// </summary>
    public partial class TyreAnalysisTab : UserControl
    {
        public TyreAnalysisTab()
        {
            // Starts with no sorted column, so the first click on any header always sorts
            // ascending.
            this.LastHeaderClicked = null;
            this.LastDirection = ListSortDirection.Ascending;
            this.InitializeComponent();
        }

        private ListSortDirection LastDirection { get; set; }

        private GridViewColumnHeader LastHeaderClicked { get; set; }

        private void ListView_Click(object sender, RoutedEventArgs e)
        {
            GridViewColumnHeader headerClicked = e.OriginalSource as GridViewColumnHeader;
            // Padding headers fill space beyond the last column and are not tied to any column, so
            // they are ignored.
            if (headerClicked != null && headerClicked.Role != GridViewColumnHeaderRole.Padding)
            {
                ListSortDirection direction;
                string columnHeader = string.Empty;
                string headerCaption = headerClicked.Column.Header as string;
                // Header captions are compared with the localised resource strings to find the
                // property name to sort by. Any other header returns early and leaves the previous
                // sort and arrow untouched.
                if (string.Equals(headerCaption, Melmevo.VBOXTestSuite.TxPHTest.Properties.Resources.Tyre))
                {
                    columnHeader = "Caption";
                }
                else if (string.Equals(headerCaption, Melmevo.VBOXTestSuite.TxPHTest.Properties.Resources.RimSize))
                {
                    columnHeader = "RimDiameter";
                }
                else if (string.Equals(headerCaption, Melmevo.VBOXTestSuite.TxPHTest.Properties.Resources.Brand))
                {
                    columnHeader = "Brand";
                }
                else if (string.Equals(headerCaption, Melmevo.VBOXTestSuite.TxPHTest.Properties.Resources.TxPH))
                {
                    columnHeader = "TkPH";
                }
                else
                {
                    return;
                }

                // A different column always starts ascending, and a second click on the same
                // column flips the last direction.
                if (headerClicked != this.LastHeaderClicked)
                {
                    direction = ListSortDirection.Ascending;
                }
                else
                {
                    if (this.LastDirection == ListSortDirection.Ascending)
                    {
                        direction = ListSortDirection.Descending;
                    }
                    else
                    {
                        direction = ListSortDirection.Ascending;
                    }
                }

                this.Sort(columnHeader, direction);

                if (direction == ListSortDirection.Ascending)
                {
                    // The arrow templates are looked up in the list view's resources; the previous
                    // header's template is then cleared so only one column shows an arrow.
                    headerClicked.Column.HeaderTemplate = this.lv.Resources["HeaderTemplateArrowUp"] as DataTemplate;
                }
                else
                {
                    headerClicked.Column.HeaderTemplate = this.lv.Resources["HeaderTemplateArrowDown"] as DataTemplate;
                }

                // Remove arrow from previously sorted header 
                if (this.LastHeaderClicked != null && this.LastHeaderClicked != headerClicked)
                {
                    this.LastHeaderClicked.Column.HeaderTemplate = null;
                }

                // Remembered only after sorting succeeds, so the next click can compare against
                // this header.
                this.LastHeaderClicked = headerClicked;
                this.LastDirection = direction;
            }
        }

        private void Sort(string sortBy, ListSortDirection direction)
        {
            // Sorts the default view of the item source, so other controls bound to the same
            // collection see the same order. Clearing the descriptions first keeps a single sort
            // key, and Refresh reapplies the order.
            ICollectionView dataView = CollectionViewSource.GetDefaultView(this.lv.ItemsSource);

            dataView.SortDescriptions.Clear();
            SortDescription sd = new SortDescription(sortBy, direction);
            dataView.SortDescriptions.Add(sd);
            dataView.Refresh();
        }

        private void lv_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // Runs the edit command only when the double-clicked element belongs to a
            // TyreSelection row and the command can currently execute, so clicks on headers or
            // empty space do nothing.
            if (((FrameworkElement)e.OriginalSource).DataContext is TyreSelection && this.editTyre.Command.CanExecute(null))
            {
                this.editTyre.Command.Execute(null);
            }
        }
    }
}
