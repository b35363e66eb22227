using System.Collections;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;

namespace Melmevo.WPF.Controls
{
    /// <summary>
    /// Interaction logic for MenuComboBox.xaml
    /// </summary>
    public partial class MenuComboBox : Menu
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="MenuComboBox"/> class.
        /// </summary>
        public MenuComboBox()
        {
            InitializeComponent();
        }

        #region SelectedItem

        /// <summary>
        /// The <see cref="DependencyProperty"/> used to indicate the currently selected item.
        /// </summary>
        public static readonly DependencyProperty SelectedItemProperty = DependencyProperty.Register("SelectedItem", typeof(object), typeof(MenuComboBox), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.None));

        /// <summary>
        /// Gets or sets the item selected in this ComboBox
        /// </summary>
        [Category("Common")]
        [Browsable(true)]
        [Description("The value selected in this ComboBox")]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public object SelectedItem
        {
            get { return (object)this.GetValue(MenuComboBox.SelectedItemProperty); }
            set { this.SetValue(MenuComboBox.SelectedItemProperty, value); }
        }

        #endregion SelectedItem

        #region MenuItems

        /// <summary>
        /// Represents the dependency property used to supply menu items for the menu
        /// </summary>
        public static readonly DependencyProperty MenuItemsProperty = DependencyProperty.Register("MenuItems", typeof(IEnumerable), typeof(MenuComboBox), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.None));

        /// <summary>
        /// Gets or sets the menu items to be displayed when the drop down part is shown
        /// </summary>
        [Category("Common")]
        [Browsable(true)]
        [Description("Menu items displayed when the drop down part is shown")]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public IEnumerable MenuItems
        {
            get { return (IEnumerable)this.GetValue(MenuComboBox.MenuItemsProperty); }
            set { this.SetValue(MenuComboBox.MenuItemsProperty, value); }
        }

        #endregion MenuItems

        /// <summary>
        /// Invoked when an Click event bubbles to this object from a menu item.
        /// Copies the clicked menu item's data into the SelectedItem.
        /// </summary>
        /// <param name="sender">The menu item.</param>
        /// <param name="e">Event args</param>
        private void OnMenuItemClick(object sender, RoutedEventArgs e)
        {
            // The style's Click handler is attached to every MenuItem, including the header item.
            // It runs once for each item the event bubbles through, so the clicked item is taken
            // from OriginalSource rather than sender.
            MenuItem mi = e.OriginalSource as MenuItem;
            if (null == mi)
            {
                return;
            }

            // Items generated from MenuItems carry their data item as DataContext.
            if (null != mi.DataContext)
            {
                // An item whose DataContext is just the one inherited from this control is not a
                // data item, so the selection is left unchanged.
                if (mi.DataContext != this.DataContext)
                {
                    this.SelectedItem = mi.DataContext;
                }
            }
            else
            {
                // Items with no DataContext at all select their Header instead.
                this.SelectedItem = mi.Header;
            }
        }

        private void OnMenuOpened(object sender, RoutedEventArgs e)
        {
            // The chrome stays pressed while the drop-down is open, like a combo box button.
            Chrome.RenderPressed = true;
        }

        private void OnMenuClosed(object sender, RoutedEventArgs e)
        {
            Chrome.RenderPressed = false;
            // Focus goes back to the header label, which is made focusable in XAML, once the
            // drop-down closes.
            this.HeaderItemLabel.Focus();
        }
    }
}
