/*
 * Keeps one shared record of which module expander the user selected. When a calibration mode
 * message arrives over the default messenger, it broadcasts either the module and axis under
 * calibration or that saved selection. The selection and the flag are static, so every instance
 * reads and writes the same state.
 */
using System.Windows.Controls;
using GalaSoft.MvvmLight.Messaging;
using Melmevo.FileRoutines.MelmevoDataFile;
using Melmevo.VBox.Setup;

namespace Melmevo.SetupUI.VBOX3iv2
{
    /// <summary>
    /// Interaction logic for GyroCalibrationSettings.xaml
    /// </summary>
    public partial class GyroCalibrationSettings
    {
        /// <summary>
        /// Starts at the Console record with 0 until a selection is made.
        /// </summary>
        private static (VbbFile.RecordId, int) selectedExpander = (VbbFile.RecordId.Console, 0);

        internal static (VbbFile.RecordId ecuId, int moduleSerialNumber) SelectedExpander
        {
            get => selectedExpander;
            set
            {
                // Selections made while a calibration runs are dropped, so the expander restored
                // afterwards is the one chosen before it started.
                if(!IsCalibrating)
                    selectedExpander = (value.Item1, value.Item2);
            }
        }

        internal static bool IsCalibrating { get; private set; } = false; 

        public GyroCalibrationSettings()
        {
            Messenger.Default.Register<(CalibrationType, VbbFile.RecordId, int)>(this, OnCalibrationModeChanged);
            InitializeComponent();
        }

        ~GyroCalibrationSettings()
        {
            Messenger.Default.Unregister<(CalibrationType, VbbFile.RecordId, int)>(this, OnCalibrationModeChanged);
        }

        private void OnCalibrationModeChanged((CalibrationType calibrationMode, VbbFile.RecordId moduleRecordId, int axisId) data)
        {
            // Only bias calibration and the spin rate test count as calibrating; any other mode
            // clears the flag. Both branches below send the same tuple type, so one recipient
            // receives either.
            IsCalibrating = data.calibrationMode == CalibrationType.BiasCalibration || data.calibrationMode == CalibrationType.SpinRateTest;

            if(IsCalibrating)
            {
                Messenger.Default.Send((data.moduleRecordId, data.axisId));
            }
            else
            {
                Messenger.Default.Send(SelectedExpander);
            }
        }
    }
}
