/*
 * A dashboard gauge that shows where a value sits against a target. TargetValue and TargetRange
 * define a window, and ValueChanged places Value on myTrack as a fraction of that window. Property
 * callbacks round the target settings to DataType's precision. They also keep TargetRange between
 * twice the Tolerance and RangeMaxValue, which is 8 times the Tolerance, or 100 when Tolerance is
 * 0. The tickbar receives the settings only when SettingsCommited runs, which also writes the
 * tolerance band (target ± tolerance) into DataType; assigning a new DataType writes the same
 * band.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using Melmevo.DataSource;
using Melmevo.Utilities;
using Melmevo.Utilities.Win;
using Melmevo.WPF.Controls.Properties;
using Melmevo.WPF.Utilities;

namespace Melmevo.WPF.Controls
{
    /// <summary>
    /// Interaction logic for LinearTargetGauge.xaml
    /// </summary>
    public partial class LinearTargetGauge : UserControl, IDashboardControl, ILinearTargetGauge
    {
        #region Dependency Properties
        /// <summary>
        /// The full width of the window, centred on TargetValue, with a default of 4.
        /// </summary>
        public static readonly DependencyProperty TargetRangeProperty =
            DependencyProperty.Register("TargetRange", typeof(double), typeof(LinearTargetGauge), new PropertyMetadata(4.0, TargetRangePropertyChanged));

        public static readonly DependencyProperty TargetValueProperty =
            DependencyProperty.Register("TargetValue", typeof(double), typeof(LinearTargetGauge), new PropertyMetadata(0.0, TargetValuePropertyChanged));

        /// <summary>
        /// The default of 1 means the range limits start at 2 and 8.
        /// </summary>
        public static readonly DependencyProperty ToleranceProperty =
            DependencyProperty.Register("Tolerance", typeof(double), typeof(LinearTargetGauge), new PropertyMetadata(1.0, ToleranceChanged));

        /// <summary>
        /// Only changes to Value move the track; changing the target or range leaves it where it is
        /// until the next Value arrives.
        /// </summary>
        public static readonly DependencyProperty ValueProperty =
            DependencyProperty.Register("Value", typeof(double), typeof(LinearTargetGauge), new PropertyMetadata(0.0, ValueChanged));
        #endregion

        #region Events
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Used for DataType and for the computed ToleranceRange and RangeMaxValue, which have no
        /// dependency properties of their own.
        /// </summary>
        protected void OnPropertyChanged([CallerMemberName]string propertyName = null, bool beginInvoke = false)
        {
            PropertyChanged.Raise(this, propertyName, beginInvoke);
        }

        protected void OnPropertyChangedUI([CallerMemberName]string propertyName = null, InvokeMode invokeMode = InvokeMode.BeginInvoke)
        {
            PropertyChanged.RaiseOnUI(this, propertyName, invokeMode);
        }

        protected void ClearPropertyChanged()
        {
            PropertyChanged = null;
        }
        #endregion

        /// <summary>
        /// Assigning the rounded value re-enters this callback. WPF raises no further change once
        /// the stored value equals the new one.
        /// </summary>
        private static void TargetRangePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            LinearTargetGauge targetGauge = (LinearTargetGauge)d;
            // Without a DataType the value is kept exactly as set.
            if (targetGauge.DataType != null)
            {
                targetGauge.TargetRange = targetGauge.DataType.RoundValueToCorrectPrecision(targetGauge.TargetRange);
            }
        }

        private static void TargetValuePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            LinearTargetGauge targetGauge = (LinearTargetGauge)d;
            if (targetGauge.DataType != null)
            {
                targetGauge.TargetValue = targetGauge.DataType.RoundValueToCorrectPrecision(targetGauge.TargetValue);
            }
        }

        private static void ToleranceChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            LinearTargetGauge targetGauge = (LinearTargetGauge)d;
            if (targetGauge.DataType != null)
            {
                targetGauge.Tolerance = targetGauge.DataType.RoundValueToCorrectPrecision(targetGauge.Tolerance);
            }
            // ToleranceRange and RangeMaxValue derive from Tolerance and act as the editor's
            // bounds for TargetRange, so they are announced before the clamping below.
            targetGauge.OnPropertyChanged("ToleranceRange");
            targetGauge.OnPropertyChanged("RangeMaxValue");
            // Example: Tolerance 0.5 gives a maximum of 4, so a TargetRange of 6 becomes 4.
            if (targetGauge.TargetRange > targetGauge.RangeMaxValue)
            {
                targetGauge.TargetRange = targetGauge.RangeMaxValue;
            }

            // Example: Tolerance 1.5 raises a TargetRange below 3 to 3. A zero Tolerance skips
            // this step, leaving only the upper limit of 100.
            if (targetGauge.Tolerance != 0 &&
                targetGauge.TargetRange < targetGauge.Tolerance * 2)
            {
                targetGauge.TargetRange = targetGauge.Tolerance * 2;
            }
        }

        /// <summary>
        /// The value is normalised to a 0–1 track position across TargetValue ± TargetRange/2. For
        /// example, target 10 and range 4 map a value of 9 to 0.25. Values outside the range land
        /// outside 0–1, and a range of 0 puts the value at 0 or 1, or at 0.5 when it equals the target.
        /// </summary>
        private static void ValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            LinearTargetGauge targetGauge = (LinearTargetGauge)d;
            double endOfRange = targetGauge.TargetValue + targetGauge.TargetRange / 2;
            double startOfRange = targetGauge.TargetValue - targetGauge.TargetRange / 2;
            double span = endOfRange - startOfRange;
            double valueInTermsOfTargetRange = span == 0
                ? (targetGauge.Value < targetGauge.TargetValue ? 0 : targetGauge.Value > targetGauge.TargetValue ? 1 : 0.5)
                : (targetGauge.Value - startOfRange) / span;
            // The fraction is assigned without clamping, so readings outside the window give
            // values below 0 or above 1.
            targetGauge.myTrack.Value = valueInTermsOfTargetRange;
        }

        private DashboardDataType dataType;

        public bool PreserveAspectRatio => false;

        public DashboardDataType DataType
        {
            get { return this.dataType; }
            set
            {
                if (this.dataType != value)
                {
                    this.dataType = value;
                    this.OnPropertyChanged();
                    // Example: target 10 and tolerance 1 give DataType a band of 9 to 11. The band
                    // uses the tolerance, not TargetRange.
                    if (this.dataType != null)
                    {
                        this.dataType.TargetRangeStartVal = this.TargetValue - this.Tolerance;
                        this.dataType.TargetRangeEndVal = this.TargetValue + this.Tolerance;
                    }
                }
            }
        }

        public double DefaultConstantWidth
        {
            get { return 300; }
        }

        public double DefaultHeight
        {
            get { return 100; }
        }

        public double DefaultWidth
        {
            get { return DefaultConstantWidth; }
        }

        /// <summary>
        /// TargetRange's limits are bound to the computed properties, so the editor's bounds follow
        /// Tolerance. Tolerance has a minimum of 0, and TargetValue has no limits.
        /// </summary>
        public List<SettingParameter> SettingParameters
        {
            get
            {
                SettingParameter targetRangeParameter = SettingParameter.CreateSettingParameter(() => TargetRange, Properties.Resources.TargetRange);
                targetRangeParameter.SetMinValueBindingProperty(() => ToleranceRange);
                targetRangeParameter.SetMaxValueBindingProperty(() => RangeMaxValue);
                SettingParameter toleranceParameter = SettingParameter.CreateSettingParameter(() => Tolerance, Properties.Resources.Tolerance);
                toleranceParameter.MinValue = 0;

                List<SettingParameter> settingParameterList = new List<SettingParameter>()
                {
                    targetRangeParameter,
                    SettingParameter.CreateSettingParameter(() => TargetValue, Properties.Resources.TargetValue),
                    toleranceParameter
                };
                return settingParameterList;
            }
        }

        public double TargetValue
        {
            get { return (double)GetValue(TargetValueProperty); }
            set { SetValue(TargetValueProperty, value); }
        }

        public double TargetRange
        {
            get { return (double)GetValue(TargetRangeProperty); }
            set { SetValue(TargetRangeProperty, value); }
        }

        public double Tolerance
        {
            get { return (double)GetValue(ToleranceProperty); }
            set { SetValue(ToleranceProperty, value); }
        }

        /// <summary>
        /// Example: Tolerance 2 gives 16. A Tolerance of 0 falls back to 100.
        /// </summary>
        public double RangeMaxValue
        { get { return Tolerance == 0 ? 100 : Tolerance * 8; } }

        public double ToleranceRange
        { get { return Tolerance * 2; } }


        public double Value
        {
            get { return (double)GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }

        /// <summary>
        /// No Loaded or resize handlers are attached, so the track position is first set when Value
        /// changes.
        /// </summary>
        public LinearTargetGauge()
        {
            InitializeComponent();
        }

        public void Dispose()
        {

        }

        /// <summary>
        /// Only the last sample is used, so an empty array throws IndexOutOfRangeException. The
        /// value is passed on unrounded.
        /// </summary>
        public void SetValue(DashBoardDataEventArgs args, (TimeSeconds Time, SpeedKilometresPerHour GpsSpeed, IMelmevoData MelmevoData, double Value, DashBoardDataEventArgs.ValueCategory ValueCategory)[] values)
        {
            (TimeSeconds Time, SpeedKilometresPerHour GpsSpeed, IMelmevoData MelmevoData, double Value, DashBoardDataEventArgs.ValueCategory ValueCategory) value = values[values.Length - 1];
            Value = value.Value;
        }

        public void SetSecondaryValue((TimeSeconds Time, SpeedKilometresPerHour GpsSpeed, IMelmevoData MelmevoData, double Value, DashBoardDataEventArgs.ValueCategory ValueCategory)[] values)
        {
        }

        public void UnitChanged()
        {
        }

        public void GaugeSizeChangeFinished()
        {
        }

        /// <summary>
        /// The tickbar gets its three values only here, and each one it receives redraws it if
        /// changed, so edits show on the scale only after settings are committed. The track
        /// position is not recalculated here.
        /// </summary>
        public void SettingsCommited()
        {
            tickbar.TargetValue = TargetValue;
            tickbar.Tolerance = Tolerance;
            tickbar.TargetRange = TargetRange;

            // Keeps DataType's band in step with the committed target and tolerance, as the
            // DataType setter does.
            if (this.dataType != null)
            {
                this.dataType.TargetRangeStartVal = this.TargetValue - this.Tolerance;
                this.dataType.TargetRangeEndVal = this.TargetValue + this.Tolerance;
            }
        }

        public void MouseWheelOnGauge(MouseWheelEventArgs e)
        {
            
        }

        public void LeftMouseButtonDownOnGauge(MouseButtonEventArgs e)
        {
            
        }

        public void LeftMouseButtonUpOnGauge(MouseButtonEventArgs e)
        {
            
        }

        public void MouseMoveOnGauge(MouseEventArgs e)
        {
            
        }

        public void LeftMouseButtonDoubleClickOnGauge(MouseButtonEventArgs e)
        {
           
        }

        /// <summary>
        /// Reports that NaN readings are not supported, and the null below means no context menu
        /// entries.
        /// </summary>
        public bool SupportsNaNValue { get { return false; } }

        public IEnumerable<(string OptionText, string OptionValue, Action selectAction)> ContextMenuOptions => null;
    }
}
