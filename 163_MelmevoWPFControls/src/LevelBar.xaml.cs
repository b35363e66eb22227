/*
 * A dashboard control that shows an integer level as a row of bars, lighting the first Value bars
 * out of TotalBars. RefreshValue builds a fresh list of Bar items and assigns it as the
 * ItemsSource of the bars element. It runs when Value changes, when the control loads, when its
 * size changes and when settings are committed. Each bar's size comes from its share of that
 * element's current width. Dashboard samples enter through SetValue, which converts the last
 * sample to an int and assigns Value, and that in turn triggers the rebuild.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.ComponentModel;
using Melmevo.WPF.Utilities;
using Melmevo.DataSource;
using Melmevo.WPF.Controls.Properties;
using Melmevo.Utilities;
using Melmevo.Utilities.Win;
using System.Runtime.CompilerServices;

namespace Melmevo.WPF.Controls
{
    /// <summary>
    /// Interaction logic for LevelBar.xaml
    /// </summary>
    public partial class LevelBar : UserControl, IDashboardControl, ILevelBar
    {
        #region Events
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// CallerMemberName fills in the calling property's name. In this class only the DataType
        /// setter raises the event, because DataType is a plain field rather than a dependency
        /// property.
        /// </summary>
        protected void OnPropertyChanged([CallerMemberName]string propertyName = null, bool beginInvoke = false)
        {
            PropertyChanged.Raise(this, propertyName, beginInvoke);
        }

        protected void OnPropertyChangedUI([CallerMemberName]string propertyName = null, InvokeMode invokeMode = InvokeMode.BeginInvoke)
        {
            PropertyChanged.RaiseOnUI(this, propertyName, invokeMode);
        }

        /// <summary>
        /// Drops every subscriber at once, so handlers attached before this call no longer receive
        /// notifications.
        /// </summary>
        protected void ClearPropertyChanged()
        {
            PropertyChanged = null;
        }
        #endregion
        #region Dependency Properties
        /// <summary>
        /// No change callback is registered, so a new colour only appears on the next RefreshValue.
        /// </summary>
        public static readonly DependencyProperty BarColorProperty =
            DependencyProperty.Register("BarColor", typeof(Brush), typeof(LevelBar), new PropertyMetadata(Brushes.LightGreen));

        /// <summary>
        /// Also has no change callback, so a new count shows only when something else calls
        /// RefreshValue, such as SettingsCommited or a resize.
        /// </summary>
        public static readonly DependencyProperty TotalBarsProperty =
            DependencyProperty.Register("TotalBars", typeof(int), typeof(LevelBar), new PropertyMetadata(20));

        /// <summary>
        /// ValueChanged rebuilds the bar list whenever the level changes.
        /// </summary>
        public static readonly DependencyProperty ValueProperty =
            DependencyProperty.Register("Value", typeof(int), typeof(LevelBar), new PropertyMetadata(0, ValueChanged));

        private DashboardDataType dataType;

        /// <summary>
        /// Gets or sets the bar color.
        /// </summary>
        public Brush BarColor
        {
            get { return (Brush)GetValue(BarColorProperty); }
            set { SetValue(BarColorProperty, value); }
        }

        public DashboardDataType DataType
        {
            get { return this.dataType; }
            set
            {
                // The equality check means that assigning the same DataType again raises no
                // PropertyChanged.
                if (this.dataType != value)
                {
                    this.dataType = value;
                    this.OnPropertyChanged();
                }
            }
        }

        public bool PreserveAspectRatio => false;

        /// <summary>
        /// DefaultWidth forwards to this value, so the default footprint is 300 by 100.
        /// </summary>
        public double DefaultConstantWidth
        {
            get { return 300; }
        }

        public double DefaultHeight { get { return 100; } }

        public double DefaultWidth
        {
            get { return DefaultConstantWidth; }
        }

        /// <summary>
        /// A new list is built on each read. The only editable setting is TotalBars, with a minimum
        /// of 1 because RefreshValue divides the width by it.
        /// </summary>
        public List<SettingParameter> SettingParameters
        {
            get
            {
                SettingParameter totalBarsParameter = SettingParameter.CreateSettingParameter(() => TotalBars, Properties.Resources.TotalBars);
                totalBarsParameter.MinValue = 1;
                List<SettingParameter> settingParameterList = new List<SettingParameter>()
                {
                    totalBarsParameter
                };
                return settingParameterList;
            }
        }

        /// <summary>
        /// Gets or sets the total number of bars.
        /// </summary>
        public int TotalBars
        {
            get { return (int)GetValue(TotalBarsProperty); }
            set { SetValue(TotalBarsProperty, value); }
        }

        /// <summary>
        /// Gets or sets the value.
        /// </summary>
        public int Value
        {
            get { return (int)GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }
        #endregion
        #region Constructor
        /// <summary>
        /// The handlers are needed because bar widths come from ActualWidth, which is 0 until
        /// layout runs; without them the first bars would have no width.
        /// </summary>
        public LevelBar()
        {
            InitializeComponent();

            Loaded += LevelBar_Loaded;
            SizeChanged += LevelBar_SizeChanged;
        }

        public void Dispose()
        {

        }
        #endregion
        #region Bar Class

        /// <summary>
        /// One slot in the row. Its values are fixed at construction and PropertyChanged is never
        /// raised, so a change means building a new Bar. Of the slot width, half is the visible bar
        /// and a quarter goes to each side margin: a 15 px slot gives margins of 3.75 and a bar of
        /// 7.5.
        /// </summary>
        public class Bar : INotifyPropertyChanged
        {
            #region Data members

            /// <summary>
            /// Highlighted variable.
            /// </summary>
            private bool highlighted;

            /// <summary>
            /// Highlighted colour variable.
            /// </summary>
            private Brush highlightedColour;

            /// <summary>
            /// Width variable.
            /// </summary>
            private double width;

            #endregion

            #region Constructors

            /// <summary>
            /// Initializes a new instance of the <see cref="Bar"/> class.
            /// </summary>
            /// <param name="highlighted">if set to <c>true</c> [highlighted].</param>
            /// <param name="width">The width.</param>
            /// <param name="highlightedColour">Color of the bar's highlighted color.</param>
            public Bar(bool highlighted, double width, Brush highlightedColour)
            {
                this.highlighted = highlighted;
                this.width = width;
                this.highlightedColour = highlightedColour;
            }

            #endregion

            #region Public properties

            /// <summary>
            /// Gets the size of the bar margin.
            /// </summary>
            public Thickness BarMargin
            {
                // Top and bottom margins stay at 10 whatever the slot width.
                get { return new Thickness(width / 4, 10, width / 4, 10); }
            }

            /// <summary>
            /// Gets the size of the bar.
            /// </summary>
            public double BarWidth
            {
                get { return width / 2; }
            }

            /// <summary>
            /// Gets a value indicating whether this <see cref="Bar" /> is highlighted.
            /// </summary>
            /// <value><c>true</c> if highlighted; otherwise, <c>false</c>.</value>
            public bool Highlighted
            {
                get { return highlighted; }
            }

            /// <summary>
            /// Gets the highlighted colour.
            /// </summary>
            /// <value>The highlighted colour.</value>
            public Brush HighlightedColour
            {
                // An unlit bar is painted Transparent, so it keeps its space in the row but shows
                // nothing.
                get
                {
                    if (highlighted)
                    {
                        return highlightedColour;
                    }

                    return Brushes.Transparent;
                }
            }
            #endregion

            public event PropertyChangedEventHandler PropertyChanged;
        }

        #endregion

        #region Event Handler
        void LevelBar_Loaded(object sender, RoutedEventArgs e)
        {
            RefreshValue();
        }

        void LevelBar_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            RefreshValue();
        }
        #endregion
        #region OnValueChanged
        /// <summary>
        /// A static callback shared by every LevelBar, so it casts the sender to reach that
        /// instance's RefreshValue.
        /// </summary>
        private static void ValueChanged(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs dependencyPropertyChangedEventArgs)
        {
            LevelBar levelBar = (LevelBar)dependencyObject;
            levelBar.RefreshValue();
        }
        #endregion

        #region Refresh
        /// <summary>
        /// Example: ActualWidth 300, TotalBars 20, Value 7 gives slot width 15, with bars 0 to 6
        /// lit and the other 13 transparent. A Value of 0 or below lights none, and a Value of
        /// TotalBars or more lights all.
        /// </summary>
        private void RefreshValue()
        {
            List<Bar> barList = new List<Bar>();
            int i;
            double width;

            width = bars.ActualWidth / TotalBars;

            for (i = 0; i < TotalBars; i++)
            {
                barList.Add(new Bar(i < Value, width, BarColor));
            }

            // The whole source is replaced each time rather than changing existing items.
            bars.ItemsSource = barList;
        }
        #endregion

        public bool SupportsNaNValue { get { return false; } }

        /// <summary>
        /// Null means this control offers no context menu entries.
        /// </summary>
        public IEnumerable<(string OptionText, string OptionValue, Action selectAction)> ContextMenuOptions => null;

        /// <summary>
        /// Only the last sample in the array is used, so an empty array throws
        /// IndexOutOfRangeException. Convert.ToInt32 rounds halves to even: 6.5 becomes 6 and 7.5
        /// becomes 8.
        /// </summary>
        public void SetValue(DashBoardDataEventArgs args, (TimeSeconds Time, SpeedKilometresPerHour GpsSpeed, IMelmevoData MelmevoData, double Value, DashBoardDataEventArgs.ValueCategory ValueCategory)[] values)
        {
            (TimeSeconds Time, SpeedKilometresPerHour GpsSpeed, IMelmevoData MelmevoData, double Value, DashBoardDataEventArgs.ValueCategory ValueCategory) value = values[values.Length - 1];
            Value = Convert.ToInt32(value.Value);
        }

        /// <summary>
        /// Secondary values, unit changes and resize completion have no effect on this control.
        /// </summary>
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
        /// Re-running RefreshValue is what makes edited TotalBars or BarColor settings appear,
        /// since those properties have no callbacks of their own.
        /// </summary>
        public void SettingsCommited()
        {
            RefreshValue();
        }

        /// <summary>
        /// The mouse hooks below do nothing, so the bar does not react to input.
        /// </summary>
        public void MouseWheelOnGauge(System.Windows.Input.MouseWheelEventArgs e)
        {

        }

        public void LeftMouseButtonDownOnGauge(System.Windows.Input.MouseButtonEventArgs e)
        {
            
        }

        public void LeftMouseButtonUpOnGauge(System.Windows.Input.MouseButtonEventArgs e)
        {
            
        }

        public void MouseMoveOnGauge(System.Windows.Input.MouseEventArgs e)
        {
            
        }

        public void LeftMouseButtonDoubleClickOnGauge(System.Windows.Input.MouseButtonEventArgs e)
        {
            
        }
    }
}
