using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Melmevo.Core;
using Melmevo.Utilities;
using Melmevo.WPF.Utilities;

namespace Melmevo.VBOXTestSuite.PluginBase.Map
{
    /// <summary>
    /// The settings of the map's heat map: the channel whose value colours the track (its absolute
    /// value when Absolute), the radius of each point, the colour range from FromHSL (lowest) to
    /// ToHSL (highest) and the value range (MinVal to MaxVal, or the data's own range when Auto).
    /// A new dialog starts from the settings in use.
    /// </summary>
    [DialogView(typeof(HeatMapSettingsDialog))]
    public class HeatMapSettingsViewModel : INotifyPropertyChanged
    {
        private readonly MapAreaViewModel map;
        private ChannelInfo channel;
        private MelmevoCommand okCommand;
        private MelmevoCommand cancelCommand;

        internal Image imgHeatRange;
        internal double imgWidth;
        internal double imgHeight;

        public HeatMapSettingsViewModel(MapAreaViewModel map, HeatMapSettingsViewModel current)
        {
            this.map = map;
            if (current != null)
            {
                channel = current.Channel;
                Absolute = current.Absolute;
                HeatMapRadius = current.HeatMapRadius;
                Auto = current.Auto;
                MinVal = current.MinVal;
                MaxVal = current.MaxVal;
                FromHSL = current.FromHSL;
                ToHSL = current.ToHSL;
            }
            else
            {
                channel = AvailableChannels.FirstOrDefault();
                HeatMapRadius = 10;
                Auto = true;
                FromHSL = (240, 1, 0.5);
                ToHSL = (0, 1, 0.5);
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public List<ChannelInfo> AvailableChannels => map.Parent?.AvailableChannels?.ToList() ?? new List<ChannelInfo>();

        public ChannelInfo Channel
        {
            get => channel;
            set
            {
                channel = value;
                PropertyChanged.Raise(this, nameof(Channel));
            }
        }

        public bool Absolute { get; set; }

        public double HeatMapRadius { get; set; }

        public bool Auto { get; set; }

        public double MinVal { get; set; }

        public double MaxVal { get; set; }

        public (double H, double S, double L) FromHSL { get; set; }

        public (double H, double S, double L) ToHSL { get; set; }

        public MelmevoCommand OKCommand => okCommand ?? (okCommand = new Melmevo.Core.Win.MelmevoCommand(p => DialogService.MyInstance.CloseDialog(this, true), p => Channel != null));

        public MelmevoCommand CancelCommand => cancelCommand ?? (cancelCommand = new Melmevo.Core.Win.MelmevoCommand(p => DialogService.MyInstance.CloseDialog(this, false)));

        /// <summary>Draws the colour range, lowest value on the left, into the dialog's image.</summary>
        internal void DrawHeatRange()
        {
            if (imgHeatRange == null || imgWidth <= 0 || imgHeight <= 0)
            {
                return;
            }
            var brush = new LinearGradientBrush { StartPoint = new Point(0, 0.5), EndPoint = new Point(1, 0.5) };
            const int steps = 10;
            for (int i = 0; i <= steps; i++)
            {
                double f = (double)i / steps;
                brush.GradientStops.Add(new GradientStop(FromHsl(FromHSL.H + ((ToHSL.H - FromHSL.H) * f), FromHSL.S + ((ToHSL.S - FromHSL.S) * f), FromHSL.L + ((ToHSL.L - FromHSL.L) * f)), f));
            }
            var drawing = new GeometryDrawing(brush, null, new RectangleGeometry(new Rect(0, 0, imgWidth, imgHeight)));
            imgHeatRange.Source = new DrawingImage(drawing);
        }

        /// <summary>The colour of a hue (degrees), saturation and lightness (0 to 1).</summary>
        private static Color FromHsl(double h, double s, double l)
        {
            double c = (1 - Math.Abs((2 * l) - 1)) * s;
            double hp = (((h % 360) + 360) % 360) / 60;
            double x = c * (1 - Math.Abs((hp % 2) - 1));
            double r = 0, g = 0, b = 0;
            if (hp < 1) { r = c; g = x; }
            else if (hp < 2) { r = x; g = c; }
            else if (hp < 3) { g = c; b = x; }
            else if (hp < 4) { g = x; b = c; }
            else if (hp < 5) { r = x; b = c; }
            else { r = c; b = x; }
            double m = l - (c / 2);
            return Color.FromRgb((byte)Math.Round((r + m) * 255), (byte)Math.Round((g + m) * 255), (byte)Math.Round((b + m) * 255));
        }
    }
}
