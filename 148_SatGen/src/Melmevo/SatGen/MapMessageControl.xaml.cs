using System.Windows;
using System.Windows.Controls;

namespace Melmevo.SatGen
{
    /// <summary>
    /// Interaction logic for MapMessageControl.xaml
    /// </summary>
    public partial class MapMessageControl : UserControl
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="MapMessageControl"/> class.
        /// </summary>
        public MapMessageControl()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// Identified the <see cref="Message"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty MessageProperty =
            DependencyProperty.Register(nameof(Message), typeof(DataTemplate), typeof(MapMessageControl));

        /// <summary>
        /// Gets or sets the <see cref="Message"/>.
        /// </summary>
        public DataTemplate Message
        {
            // Message is a DataTemplate rather than text, so the caller supplies the markup shown
            // on the map. It has no default and stays null until it is set.
            get { return (DataTemplate)this.GetValue(MessageProperty); }
            set { this.SetValue(MessageProperty, value); }
        }
    }
}
