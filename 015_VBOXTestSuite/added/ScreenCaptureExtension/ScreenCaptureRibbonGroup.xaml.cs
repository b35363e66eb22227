using System.Windows.Controls.Ribbon;

namespace VBOXTestSuite.ScreenCaptureExtension
{
    /// <summary>
    /// The screen recorder's group on the video tab (its data context is the
    /// <see cref="ScreenCaptureViewModel"/>): install or update, start, pause, stop, quality, frame
    /// rate and output folder.
    /// </summary>
    public partial class ScreenCaptureRibbonGroup : RibbonGroup
    {
        public ScreenCaptureRibbonGroup()
        {
            InitializeComponent();
        }
    }
}
