/*
 * Holds a signal's Scale and Offset as bindable float properties and reports itself valid when
 * both of its editing hosts are valid.
 */
using System.Windows;

namespace Melmevo.WPF.Controls.CAN.Signal
{
    /// <summary>
    /// Interaction logic for ValueAdjustmentSettings.xaml
    /// </summary>
    public partial class ValueAdjustmentSettings : ComponentControlBase
    {
        /// <summary>
        /// Registered without metadata, so Scale and Offset both start at 0 and their changes run
        /// no callback.
        /// </summary>
        public static readonly DependencyProperty ScaleProperty =
            DependencyProperty.Register("Scale", typeof(float), typeof(ValueAdjustmentSettings));

        public static readonly DependencyProperty OffsetProperty =
            DependencyProperty.Register("Offset", typeof(float), typeof(ValueAdjustmentSettings));

        public ValueAdjustmentSettings()
        {
            InitializeComponent();
        }

        public float Scale
        {
            get { return (float)GetValue(ScaleProperty); }
            set { SetValue(ScaleProperty, value); }
        }

        public float Offset
        {
            get { return (float)GetValue(OffsetProperty); }
            set { SetValue(OffsetProperty, value); }
        }

        /// <summary>
        /// Only the states of the two hosts decide validity; the class sets no range of its own on
        /// Scale or Offset.
        /// </summary>
        protected override bool AreAllLogicalChildrenValid()
        {
            return ScaleHost.IsValid &&
                   OffsetHost.IsValid;
        }
    }
}
