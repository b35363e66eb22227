/*
 * A tree of CAN database presets that turns the selected node into SelectedSignal and notifies
 * listeners. Each selection change sets the property first and then raises
 * OnSelectedSignalChanged. Selecting a node that is not a CanFullSignal yields null.
 * ClearSelectedItems walks the tree's generated item containers recursively and deselects each
 * one.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using Melmevo.DataSource;

namespace Melmevo.MVVM
{
    /// <summary>
    /// Interaction logic for DataBaseTreeView.xaml
    /// </summary>
    public partial class DataBaseTreeView : UserControl
    {
        #region Dependency properties

        public static readonly DependencyProperty SelectedCanDataBaseProperty =
            DependencyProperty.Register("SelectedCanDataBase", typeof(SelectedCanDataBase), typeof(DataBaseTreeView), new FrameworkPropertyMetadata(
                null, FrameworkPropertyMetadataOptions.None));

        public static readonly DependencyProperty SelectedSignalProperty =
            DependencyProperty.Register("SelectedSignal", typeof(CanFullSignal), typeof(DataBaseTreeView), new FrameworkPropertyMetadata(
                null, FrameworkPropertyMetadataOptions.None, OnSelectedSignalPropertyChanged));

        #endregion
        #region Properties

        /// <summary>
        /// Selected CAN database
        /// </summary>
        [Description("The selected CAN database")]
        [Category("Common")]
        [Browsable(true)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public SelectedCanDataBase SelectedCanDataBase
        {
            get { return (SelectedCanDataBase)GetValue(SelectedCanDataBaseProperty); }
            set { SetValue(SelectedCanDataBaseProperty, value); }
        }

        /// <summary>
        /// CAN signal selected in the database preset tree
        /// </summary>
        [Description("CAN signal initially selected in the module")]
        [Category("Common")]
        [Browsable(true)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public CanFullSignal SelectedSignal
        {
            get { return (CanFullSignal)GetValue(SelectedSignalProperty); }
            set { SetValue(SelectedSignalProperty, value); }
        }

        static void OnSelectedSignalPropertyChanged(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs e)
        {
        }
        #endregion

        #region Event handlers

        /// <summary>
        /// The event is raised on every selection change, including a move to a node that is not a
        /// signal, in which case SelectedSignal is already null.
        /// </summary>
        public event EventHandler OnSelectedSignalChanged;

        private void OnSelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            // Group or database nodes fail the cast, so listeners must handle a null
            // SelectedSignal.
            SelectedSignal = e.NewValue as CanFullSignal;
            OnSelectedSignalChanged?.Invoke(this, EventArgs.Empty);
        }
        #endregion

        #region Methods

        /// <summary>
        /// Constructor
        /// </summary>
        public DataBaseTreeView()
        {
            InitializeComponent();
        }

        public void ClearSelectedItems()
        {
            ClearTreeViewSelectedItem(PresetsTreeView);
        }

        /// <summary>
        /// Only items whose containers have been generated are visited. ContainerFromIndex returns
        /// null for the others, so their subtrees are skipped.
        /// </summary>
        private static void ClearTreeViewSelectedItem(TreeView tv)
        {
            void ClearSelectionInternal(ItemCollection ic, ItemContainerGenerator icg)
            {
                if (ic != null && icg != null)
                {
                    for (int i = 0; i < ic.Count; i++)
                    {
                        TreeViewItem tvi = icg.ContainerFromIndex(i) as TreeViewItem;
                        if (tvi != null)
                        {
                            // Descendants are deselected before their parent, and the recursion
                            // reaches every realised depth of the tree.
                            ClearSelectionInternal(tvi.Items, tvi.ItemContainerGenerator);
                            tvi.IsSelected = false;
                        }
                    }
                }
            }
            if (tv != null)
            {
                ClearSelectionInternal(tv.Items, tv.ItemContainerGenerator);
            }
        }
        #endregion
    }
}
