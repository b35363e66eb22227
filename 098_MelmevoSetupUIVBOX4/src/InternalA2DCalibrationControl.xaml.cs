using System.Windows;
using System.Windows.Controls;

using Melmevo.VBox.Setup;
using Melmevo.WPF.Controls;

namespace Melmevo.SetupUI.VBOX4
{
    /// <summary>
    /// Represents a GUI for perfoming mutiple internal analogue to digital calibrations.
    /// </summary>
    public partial class InternalA2DCalibrationControl : UserControl
    {
        /// <summary>
        /// <see cref="DependencyProperty"/> for <see cref="VBox"/>.
        /// </summary>
        public static readonly DependencyProperty VBoxProperty = DependencyProperty.Register(
            "VBox",
            typeof(MelmevoModule),
            typeof(InternalA2DCalibrationControl),
            new PropertyMetadata(null));

        /// <summary>
        /// Initialises a new instance of the <see cref="InternalA2DCalibrationControl"/> class.
        /// </summary>
        public InternalA2DCalibrationControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Gets or sets the <see cref="MelmevoModule"/>.
        /// </summary>
        public MelmevoModule VBox
        {
            get
            {
                return (MelmevoModule)GetValue(VBoxProperty);
            }

            set
            {
                SetValue(VBoxProperty, value);
            }
        }

        /// <summary>
        /// Calibrate Button Click event handler.
        /// </summary>
        /// <param name="sender">Sender.</param>
        /// <param name="e">Events.</param>
        private void CalibrateButton_Click(object sender, RoutedEventArgs e)
        {
            // Requires a VBoxApiModuleBase as DataContext and a VBox that implements both the
            // calibration and API interfaces. If any of these is missing, the click does nothing.
            VBoxApiModuleBase module = DataContext as VBoxApiModuleBase;
            ISupportsInternalA2DCalibration supportsInternalA2D = VBox as ISupportsInternalA2DCalibration;
            IVBoxApi vboxApi = VBox as IVBoxApi;
            if ((module != null) && (supportsInternalA2D != null) && (vboxApi != null))
            {
                // Live preview is paused while the calibration window is open. ShowDialog blocks,
                // so preview resumes only after the window closes.
                vboxApi.SuspendLivePreview();

                InternalA2DCalibrationUI internalA2DCalibration = new InternalA2DCalibrationUI()
                {
                    InternalA2DCalibration = supportsInternalA2D.InternalAnalogueToDigitalCalibration,
                    Port = supportsInternalA2D.InternalAnalogueToDigitalCalibration.Port,
                    Topmost = true,
                    WindowStartupLocation = WindowStartupLocation.CenterScreen,
                };

                internalA2DCalibration.ShowDialog();

                vboxApi.ResumeLivePreview();
            }
        }
    }
}
