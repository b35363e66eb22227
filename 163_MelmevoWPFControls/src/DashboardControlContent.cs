/*
 * A Border that signals a boolean IsOnTargetRange through its border colour: YellowGreen when true
 * and the system active border brush when false. The static constructor registers the property
 * with its change callback. It also makes this type its own default style key, so a theme style
 * keyed to it is applied.
 */
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Melmevo.WPF.Controls
{
    public class DashboardControlContent : Border
    {
        #region Fields

        public static readonly DependencyProperty IsOnTargetRangeProperty;
        #endregion

        static DashboardControlContent()
        {
            // The callback fires only on a change, so while the value stays at its default false
            // the brush is not set by this code.
            IsOnTargetRangeProperty = DependencyProperty.Register("IsOnTargetRange", typeof(bool), typeof(DashboardControlContent), new PropertyMetadata(false, IsOnTargetChanged));
            DefaultStyleKeyProperty.OverrideMetadata(typeof(DashboardControlContent), new FrameworkPropertyMetadata(typeof(DashboardControlContent)));
        }

        private static void IsOnTargetChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var dashboardControlContent = (DashboardControlContent)d;
            dashboardControlContent.BorderBrush = dashboardControlContent.IsOnTargetRange ? Brushes.YellowGreen : SystemColors.ActiveBorderBrush;
        }

        public bool IsOnTargetRange
        {
            get => (bool)GetValue(IsOnTargetRangeProperty);
            set => SetValue(IsOnTargetRangeProperty, value);
        }
    }
}
