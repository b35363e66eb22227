/*
 * Holds a signal's Minimum and Maximum as bindable double properties and reports itself valid when
 * both of its editing hosts are valid.
 */
using System.Windows;

namespace Melmevo.WPF.Controls.CAN.Signal
{
    /// <summary>
    /// Interaction logic for ValueBounds.xaml
    /// </summary>
    public partial class ValueBounds : ComponentControlBase
    {
        /// <summary>
        /// Registered without metadata, so both bounds default to 0.0 and their changes run no
        /// callback.
        /// </summary>
        public static readonly DependencyProperty MinimumProperty =
            DependencyProperty.Register("Minimum", typeof(double), typeof(ValueBounds));

        public static readonly DependencyProperty MaximumProperty =
            DependencyProperty.Register("Maximum", typeof(double), typeof(ValueBounds));

        public ValueBounds()
        {
            InitializeComponent();
        }

        public double Minimum
        {
            get { return (double)GetValue(MinimumProperty); }
            set { SetValue(MinimumProperty, value); }
        }

        public double Maximum
        {
            get { return (double)GetValue(MaximumProperty); }
            set { SetValue(MaximumProperty, value); }
        }

        /// <summary>
        /// Only the states of the two hosts are checked; the class itself does not compare Minimum
        /// with Maximum.
        /// </summary>
        protected override bool AreAllLogicalChildrenValid()
        {
            return MinimumHost.IsValid &&
                   MaximumHost.IsValid;
        }
    }
}
