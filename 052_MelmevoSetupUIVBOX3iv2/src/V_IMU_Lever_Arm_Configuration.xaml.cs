/*
 * Defines a user control with six bindable string properties that label the two directions of each
 * lever-arm axis: ahead and behind, above and below, left and right. Each is a standard dependency
 * property with a CLR wrapper, so XAML can set or bind any label, and an unset label falls back to
 * its localised default.
 */
using System.Windows;
using System.Windows.Controls;
using Melmevo.Core;
using Melmevo.VBox.Setup;

namespace Melmevo.SetupUI.VBOX3iv2
{
    /// <summary>
    /// Interaction logic for ImuOffsetControl.xaml
    /// </summary>
    public partial class ImuOffsetControl : UserControl
    {
        #region Dependency properties
        /// <summary>
        /// The default is the result of LocalisedString, evaluated once when these static fields
        /// are initialised and then shared by every instance. A control that needs different text
        /// must set or bind the property.
        /// </summary>
        public static readonly DependencyProperty AheadLabelProperty =
            DependencyProperty.Register("AheadLabel", typeof(string), typeof(ImuOffsetControl), new PropertyMetadata(LeverArmBehindAhead.Ahead.LocalisedString()));
        public static readonly DependencyProperty BehindLabelProperty =
            DependencyProperty.Register("BehindLabel", typeof(string), typeof(ImuOffsetControl), new PropertyMetadata(LeverArmBehindAhead.Behind.LocalisedString()));

        public static readonly DependencyProperty AboveLabelProperty =
            DependencyProperty.Register("AboveLabel", typeof(string), typeof(ImuOffsetControl), new PropertyMetadata(LeverArmAboveBelow.Above.LocalisedString()));
        public static readonly DependencyProperty BelowLabelProperty =
            DependencyProperty.Register("BelowLabel", typeof(string), typeof(ImuOffsetControl), new PropertyMetadata(LeverArmAboveBelow.Below.LocalisedString()));

        public static readonly DependencyProperty LeftLabelProperty =
            DependencyProperty.Register("LeftLabel", typeof(string), typeof(ImuOffsetControl), new PropertyMetadata(LeverArmRightLeft.Left.LocalisedString()));
        public static readonly DependencyProperty RightLabelProperty =
            DependencyProperty.Register("RightLabel", typeof(string), typeof(ImuOffsetControl), new PropertyMetadata(LeverArmRightLeft.Right.LocalisedString()));
        #endregion

        /// <summary>
        /// Each wrapper only forwards to GetValue or SetValue, because bindings and styles bypass
        /// the wrapper. Any extra behaviour placed here would not run for them.
        /// </summary>
        public string AheadLabel
        {
            get => (string)GetValue(AheadLabelProperty);
            set => SetValue(AheadLabelProperty, value);
        }
        public string BehindLabel
        {
            get => (string)GetValue(BehindLabelProperty);
            set => SetValue(BehindLabelProperty, value);
        }
        public string AboveLabel
        {
            get => (string)GetValue(AboveLabelProperty);
            set => SetValue(AboveLabelProperty, value);
        }
        public string BelowLabel
        {
            get => (string)GetValue(BelowLabelProperty);
            set => SetValue(BelowLabelProperty, value);
        }
        public string LeftLabel
        {
            get => (string)GetValue(LeftLabelProperty);
            set => SetValue(LeftLabelProperty, value);
        }
        public string RightLabel
        {
            get => (string)GetValue(RightLabelProperty);
            set => SetValue(RightLabelProperty, value);
        }

        public ImuOffsetControl()
        {
            InitializeComponent();
        }
    }
}
