using System;
using System.ComponentModel;
using System.Linq;
using System.Windows;

namespace Melmevo.WPF.Controls
{
    /// <summary>
    /// Interaction logic for TimeSpanSpinner.xaml
    /// </summary>
    public partial class TimeSpanSpinner : System.Windows.Controls.UserControl
    {
        /// <summary>
        /// Writing Value pushes its parts into the three spinners through OnValuePropertyChanged.
        /// </summary>
        public static readonly DependencyProperty ValueProperty = DependencyProperty.Register(
            "Value",
            typeof(TimeSpan),
            typeof(TimeSpanSpinner),
            new FrameworkPropertyMetadata(OnValuePropertyChanged));

        /// <summary>
        /// Private target of the spinners' MultiBinding. Its change callback copies the combined
        /// value into Value.
        /// </summary>
        private static readonly DependencyProperty UserValueProperty = DependencyProperty.Register(
            "UserValue",
            typeof(TimeSpan),
            typeof(TimeSpanSpinner),
            new FrameworkPropertyMetadata(OnUserValuePropertyChanged));

        /// <summary>
        /// Initializes a new instance of the <see cref="TimeSpanSpinner"/> class.
        /// </summary>
        public TimeSpanSpinner()
        {
            InitializeComponent();

            // Hack: create a binding from the dependency properties of the numeric boxes to the property that we're defining;
            // we'll be able to adjust the values manually.
            System.Windows.Data.MultiBinding TimeSpanBinding = new System.Windows.Data.MultiBinding();
            TimeSpanBinding.Converter = new HoursMinutesSecondsToTimeSpanConverter();
            TimeSpanBinding.Mode = System.Windows.Data.BindingMode.OneWay;
            // The order of these bindings must match the converter's indexes: hours, then minutes,
            // then seconds.
            TimeSpanBinding.Bindings.Add(new System.Windows.Data.Binding("Value") { Source = HoursNumericSpinner });
            TimeSpanBinding.Bindings.Add(new System.Windows.Data.Binding("Value") { Source = MinutesNumericSpinner });
            TimeSpanBinding.Bindings.Add(new System.Windows.Data.Binding("Value") { Source = SecondsNumericSpinner });

            // This runs after InitializeComponent, because the spinner fields are only assigned
            // there.
            this.SetBinding(UserValueProperty, TimeSpanBinding);
        }

        /// <summary>
        /// A <see cref="TimeSpan"/> value, specifying the period to edit and display.
        /// </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        [Category("Common")]
        [Description("Period of time to be displayed and edited by this control")]
        [Browsable(false)]
        public TimeSpan Value
        {
            get
            {
                return (TimeSpan)GetValue(ValueProperty);
            }
            set
            {
                SetValue(ValueProperty, value);
            }
        }

        /// <summary>
        /// Handles the changes of the <see cref="Value"/> dependency property.
        /// </summary>
        private static void OnValuePropertyChanged(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs e)
        {
            TimeSpanSpinner timeSpanSpinner = dependencyObject as TimeSpanSpinner;

            if (timeSpanSpinner == null || !(e.NewValue is TimeSpan))
            {
                return;
            }

            var timeSpan = (TimeSpan)e.NewValue;
            // Each assignment below feeds the MultiBinding, so Value passes through intermediate
            // combinations before the last spinner is set.
            timeSpanSpinner.HoursNumericSpinner.Value = 24 * timeSpan.Days + timeSpan.Hours;
            timeSpanSpinner.MinutesNumericSpinner.Value = timeSpan.Minutes;
            timeSpanSpinner.SecondsNumericSpinner.Value = timeSpan.Seconds;
        }

        /// <summary>
        /// A <see cref="TimeSpan"/> value, specifying the period edited by the user.
        /// </summary>
        /// <remarks>
        /// This property is necessary, because we cannot directly link <see cref="Value"/> and the composite value
        /// used for each of the numeric spinners (according to WPF specifications).
        /// </remarks>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [Category("Common")]
        [Description("Period of time edited by the user")]
        [Browsable(false)]
        private TimeSpan UserValue
        {
            get
            {
                return (TimeSpan)GetValue(UserValueProperty);
            }
            set
            {
                SetValue(UserValueProperty, value);
            }
        }

        /// <summary>
        /// Handles the changes of the <see cref="UserValue"/> dependency property.
        /// </summary>
        /// <param name="dependencyObject"></param>
        /// <param name="e"></param>
        private static void OnUserValuePropertyChanged(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs e)
        {
            TimeSpanSpinner timeSpanSpinner = dependencyObject as TimeSpanSpinner;

            if (timeSpanSpinner == null || !(e.NewValue is TimeSpan))
            {
                return;
            }

            // This round-trips into OnValuePropertyChanged, which normalizes the spinners. For
            // example, 0 h 75 m 0 s becomes Value 01:15:00, and the spinners then show 1, 15, 0.
            timeSpanSpinner.Value = (TimeSpan)e.NewValue;
        }
    }
}
