using System;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using Melmevo.DataSource;

namespace Melmevo.WPF.Controls.DashBoardControl
{
    /// <summary>
    /// The frame of one gauge on a dashboard: its caption above the gauge that its data type's
    /// mode asks for, a boundary shown while gauges are being arranged, and the edge under the
    /// mouse (CurrentResizeMode) while it is selected, which the dashboard uses to resize it.
    /// </summary>
    public partial class DashboardControlShell : UserControl
    {
        /// <summary>Distance (px) from an edge within which dragging resizes instead of moving.</summary>
        private const double ResizeMargin = 6;

        private readonly Border boundary;
        private readonly ContentControl gaugeHost;
        private bool isSelected;
        private bool showBoundary;
        private bool valid = true;

        public DashboardControlShell(DashboardDataType dataType)
        {
            DataType = dataType;
            Caption = new TextBlock { TextTrimming = TextTrimming.CharacterEllipsis, Margin = new Thickness(2, 0, 2, 0) };
            Caption.SetBinding(TextBlock.TextProperty, new Binding(nameof(DashboardDataType.Caption)) { Source = dataType });
            DockPanel.SetDock(Caption, Dock.Top);
            gaugeHost = new ContentControl();
            var panel = new DockPanel();
            panel.Children.Add(Caption);
            panel.Children.Add(gaugeHost);
            boundary = new Border { BorderThickness = new Thickness(1), Child = panel, Background = Brushes.Transparent };
            Content = boundary;
            CreateGauge();
            UpdateBoundary();
            dataType.PropertyChanged += DataTypeOnPropertyChanged;
        }

        public enum ResizeMode
        {
            Left,
            Right,
            Top,
            Bottom,
            TopLeft,
            TopRight,
            BottomLeft,
            BottomRight,
        }

        public event EventHandler ModeChanged;

        public event EventHandler Selected;

        public event EventHandler UnSelected;

        public DashboardDataType DataType { get; }

        public DashboardDataMode Mode => DataType.Mode;

        /// <summary>The caption shown above the gauge.</summary>
        public TextBlock Caption { get; }

        /// <summary>The gauge (an IDashboardControl) for the current mode.</summary>
        public FrameworkElement DashboardControl { get; private set; }

        /// <summary>The edge being pointed at while selected; null in the middle (a drag moves the gauge).</summary>
        public ResizeMode? CurrentResizeMode { get; set; }

        public bool IsSelected
        {
            get => isSelected;
            set
            {
                if (isSelected == value)
                {
                    return;
                }
                isSelected = value;
                if (!value)
                {
                    CurrentResizeMode = null;
                }
                UpdateBoundary();
                (value ? Selected : UnSelected)?.Invoke(this, EventArgs.Empty);
            }
        }

        public bool ShowBoundary
        {
            get => showBoundary;
            set
            {
                showBoundary = value;
                UpdateBoundary();
            }
        }

        /// <summary>False when the gauge's channel is not in the current data; the caption is greyed.</summary>
        public bool Valid
        {
            get => valid;
            set
            {
                valid = value;
                Caption.Foreground = value ? SystemColors.ControlTextBrush : SystemColors.GrayTextBrush;
            }
        }

        /// <summary>
        /// Passes data to the gauge. Values that are neither numbers nor channel data are shown as
        /// NaN, and NaN values are left out for a gauge that does not support them.
        /// </summary>
        public void SetValue(bool isOnline, DashBoardDataEventArgs args, (TimeSeconds time, SpeedKilometresPerHour speed, object value, DashBoardDataEventArgs.ValueCategory category)[] values)
        {
            if (!(DashboardControl is IDashboardControl gauge) || values == null)
            {
                return;
            }
            var converted = values.Select(v => (Time: v.time, Speed: v.speed, Data: v.value as IMelmevoData, Value: ToDouble(v.value), Category: v.category))
                .Where(v => gauge.SupportsNaNValue || !double.IsNaN(v.Value))
                .ToArray();
            if (converted.Length > 0)
            {
                gauge.SetValue(args, converted);
            }
        }

        public void GaugeSizeChangeFinished()
        {
            (DashboardControl as IDashboardControl)?.GaugeSizeChangeFinished();
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            if (!isSelected || e.LeftButton == MouseButtonState.Pressed)
            {
                return;
            }
            Point p = e.GetPosition(this);
            bool left = p.X <= ResizeMargin, right = p.X >= ActualWidth - ResizeMargin;
            bool top = p.Y <= ResizeMargin, bottom = p.Y >= ActualHeight - ResizeMargin;
            CurrentResizeMode = top && left ? ResizeMode.TopLeft
                : top && right ? ResizeMode.TopRight
                : bottom && left ? ResizeMode.BottomLeft
                : bottom && right ? ResizeMode.BottomRight
                : left ? ResizeMode.Left
                : right ? ResizeMode.Right
                : top ? ResizeMode.Top
                : bottom ? ResizeMode.Bottom
                : (ResizeMode?)null;
            Cursor = CursorFor(CurrentResizeMode);
        }

        protected override void OnMouseLeave(MouseEventArgs e)
        {
            base.OnMouseLeave(e);
            if (e.LeftButton != MouseButtonState.Pressed)
            {
                CurrentResizeMode = null;
                Cursor = null;
            }
        }

        private static Cursor CursorFor(ResizeMode? mode)
        {
            switch (mode)
            {
                case ResizeMode.Left:
                case ResizeMode.Right:
                    return Cursors.SizeWE;
                case ResizeMode.Top:
                case ResizeMode.Bottom:
                    return Cursors.SizeNS;
                case ResizeMode.TopLeft:
                case ResizeMode.BottomRight:
                    return Cursors.SizeNWSE;
                case ResizeMode.TopRight:
                case ResizeMode.BottomLeft:
                    return Cursors.SizeNESW;
                default:
                    return Cursors.SizeAll;
            }
        }

        private static double ToDouble(object value)
        {
            if (value is IConvertible convertible && !(value is string))
            {
                try
                {
                    return convertible.ToDouble(CultureInfo.InvariantCulture);
                }
                catch (Exception ex) when (ex is InvalidCastException || ex is FormatException || ex is OverflowException)
                {
                }
            }
            return double.NaN;
        }

        private void DataTypeOnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(DashboardDataType.Mode))
            {
                (DashboardControl as IDashboardControl)?.Dispose();
                CreateGauge();
                ModeChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// The gauges of this assembly: a level bar or a linear target gauge.
        /// </summary>
        private void CreateGauge()
        {
            IDashboardControl gauge;
            switch (DataType.Mode)
            {
                case DashboardDataMode.LevelBar:
                    gauge = new LevelBar();
                    break;
                case DashboardDataMode.LinearTarget:
                    gauge = new LinearTargetGauge();
                    break;
                default:
                    throw new NotSupportedException("No gauge in this assembly shows the " + DataType.Mode + " mode.");
            }
            gauge.DataType = DataType;
            DashboardControl = (FrameworkElement)gauge;
            gaugeHost.Content = DashboardControl;
        }

        private void UpdateBoundary()
        {
            boundary.BorderBrush = isSelected ? SystemColors.HighlightBrush : showBoundary ? SystemColors.ActiveBorderBrush : Brushes.Transparent;
        }
    }
}
