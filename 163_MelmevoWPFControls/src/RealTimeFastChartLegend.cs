/*
 * Wraps a GaugeChannelSelection as a bindable legend entry: caption, key, group and brush are
 * copied at construction, and LegendValue raises PropertyChanged when it changes.
 * ChangeColourCommand opens a Windows Forms colour dialog, and an accepted colour replaces the
 * brush, notifies listeners and is written back to the selection's Color string so the selection
 * keeps it.
 */
using MelmevoCommand = Melmevo.Core.Win.MelmevoCommand;
using System.ComponentModel;
using System.Windows.Media;
using Melmevo.Core;
using Melmevo.Core.Win;
using Melmevo.Utilities;

namespace Melmevo.WPF.Controls
{
    public class RealTimeFastChartLegend : INotifyPropertyChanged
    {
        private GaugeChannelSelection selection;
        private string legendValue;
        private MelmevoCommand changeColourCommand;

        public RealTimeFastChartLegend(GaugeChannelSelection selection)
        {
            this.selection = selection;
            ChannelKey = selection.ChannelKey;
            GroupId = selection.GroupId;
            LegendCaption = selection.ChannelCaption;
            // A null or empty Color string falls back to red; otherwise BrushConverter parses it,
            // e.g. "#FFFF0000".
            if (!string.IsNullOrEmpty(selection.Color))
            {
                var c = new BrushConverter();
                LegendBrush = (Brush)c.ConvertFromString(selection.Color);
            }
            else
            {
                LegendBrush = Brushes.Red;
            }
        }

        public string ChannelKey { get; private set; }

        public int GroupId { get; set; }

        public string LegendCaption { get; private set; }

        public string LegendValue 
        { 
            get
            {
                return legendValue;
            }

            set
            {
                // Equal values raise no event, so setting the same text again notifies nobody.
                if (legendValue != value)
                {
                    legendValue = value;
                    PropertyChanged.Raise(this, "LegendValue");
                }
            }
        }
        public Brush LegendBrush { get; private set; }

        public event PropertyChangedEventHandler PropertyChanged;

        public MelmevoCommand ChangeColourCommand
        {
            get
            {
                // Created on first read and reused afterwards; CanChangeColour always allows it.
                if (changeColourCommand == null)
                {
                    changeColourCommand = new MelmevoCommand(
                        this.OnChangeColour,
                        this.CanChangeColour);
                }

                return changeColourCommand;
            }
        }

        private bool CanChangeColour(object parameter)
        {
            return true;
        }

        private void OnChangeColour(object parameter)
        {
            // The cast expects a SolidColorBrush; its ARGB channels are copied across to the
            // Windows Forms colour type the dialog uses.
            var currentColor = ((SolidColorBrush)LegendBrush).Color;
            System.Windows.Forms.ColorDialog dialog = new System.Windows.Forms.ColorDialog();
            dialog.Color = System.Drawing.Color.FromArgb(currentColor.A, currentColor.R, currentColor.G, currentColor.B);

            if (dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                currentColor = Color.FromArgb(dialog.Color.A, dialog.Color.R, dialog.Color.G, dialog.Color.B);
                LegendBrush = new SolidColorBrush(currentColor);
                PropertyChanged.Raise(this, "LegendBrush");
                var f = new ColorConverter();
                // ColorConverter writes the colour as a string that the constructor's
                // BrushConverter can parse back, keeping the choice on the shared selection.
                selection.Color = f.ConvertToString(currentColor);
            }
        }
    }
}
