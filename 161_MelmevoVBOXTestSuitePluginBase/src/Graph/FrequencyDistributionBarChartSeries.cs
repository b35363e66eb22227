/*
 * Holds one bar series of a frequency distribution chart, keyed by session and result, with its
 * items and colour. Changing Colour notifies listeners of Brush, whose getter builds a new
 * SolidColorBrush from the colour on every read.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Media;
using Melmevo.Utilities;

namespace Melmevo.VBOXTestSuite.PluginBase.Graph
{
    public class FrequencyDistributionBarChartSeries : INotifyPropertyChanged
    {
        System.Windows.Media.Color colour;
        public event PropertyChangedEventHandler PropertyChanged;


        public string SessionKey { get; set; }

        public string FrequencyResultKey { get; set; }

        public int Order { get; set; }
        public System.Windows.Media.Color Colour
        {
            get
            {
                return colour;
            }
            set
            {
                if (colour != value)
                {
                    colour = value;
                    // Only Brush is announced, not Colour itself, and setting an equal colour
                    // raises nothing.
                    PropertyChanged.Raise(this, "Brush", false);
                }
            }
        }

        public Brush Brush
        {
            get
            {
                return new SolidColorBrush(colour);
            }
        }
        public List<FrequencyDistributionBarChartItem> Items { get; set; }
    }
}
