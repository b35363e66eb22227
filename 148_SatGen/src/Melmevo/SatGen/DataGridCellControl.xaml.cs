/*
 * Code-behind for a reusable cell control that exposes five dependency properties, so markup can
 * set or bind a header flag, an alignment, inner content, a displayed value and a unit string; the
 * constructor only loads the layout. Each CLR property only wraps GetValue and SetValue, and WPF
 * bindings and styles set the dependency property directly without calling these wrappers, so no
 * logic should be added to them.
 */
using System.Windows;
using System.Windows.Controls;

namespace Melmevo.SatGen
{
    public partial class DataGridCellControl : UserControl
    {
        #region Dependency Properties
        /// <summary>
        /// Defaults to false when not set.
        /// </summary>
        public static readonly DependencyProperty IsHeaderProperty =
            DependencyProperty.Register("IsHeader", typeof(bool), typeof(DataGridCellControl), new PropertyMetadata(false));

        /// <summary>
        /// Typed as HorizontalAlignment and defaults to Right when not set.
        /// </summary>
        public static readonly DependencyProperty TextAlignmentProperty =
            DependencyProperty.Register("TextAlignment", typeof(HorizontalAlignment), typeof(DataGridCellControl), new PropertyMetadata(HorizontalAlignment.Right));

        /// <summary>
        /// Accepts any FrameworkElement and defaults to null, so no inner content is supplied
        /// unless set.
        /// </summary>
        public static readonly DependencyProperty InnerContentProperty =
            DependencyProperty.Register("InnerContent", typeof(FrameworkElement), typeof(DataGridCellControl), new PropertyMetadata(null));

        /// <summary>
        /// Typed as object so numbers, strings or other values can be bound without conversion, and
        /// defaults to null.
        /// </summary>
        public static readonly DependencyProperty TextProperty =
            DependencyProperty.Register("Text", typeof(object), typeof(DataGridCellControl), new PropertyMetadata(null));

        /// <summary>
        /// Defaults to null when not set.
        /// </summary>
        public static readonly DependencyProperty DataUnitProperty =
            DependencyProperty.Register("DataUnit", typeof(string), typeof(DataGridCellControl), new PropertyMetadata(null));
        #endregion

        #region Properties
        public bool IsHeader
        {
            get => (bool)GetValue(IsHeaderProperty);
            set => SetValue(IsHeaderProperty, value);
        }

        public HorizontalAlignment TextAlignment
        {
            get => (HorizontalAlignment)GetValue(TextAlignmentProperty);
            set => SetValue(TextAlignmentProperty, value);
        }

        public FrameworkElement InnerContent
        {
            get => (FrameworkElement)GetValue(InnerContentProperty);
            set => SetValue(InnerContentProperty, value);
        }

        public object Text
        {
            get => (object)GetValue(TextProperty);
            set => SetValue(TextProperty, value);
        }

        public string DataUnit
        {
            get => (string)GetValue(DataUnitProperty);
            set => SetValue(DataUnitProperty, value);
        }
        #endregion

        public DataGridCellControl()
        {
            this.InitializeComponent();
        }
    }
}
