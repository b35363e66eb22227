using System.Windows.Controls;

namespace Melmevo.SatGen
{
    /// <summary>
    /// Interaction logic for TimelineDataShape.xaml
    /// </summary>
    public partial class TimelineDataShape : UserControl
    {
        /// <summary>
        /// Only loads the XAML layout; this shape has no code-behind logic.
        /// </summary>
        public TimelineDataShape()
        {
            this.InitializeComponent();
        }
    }
}
