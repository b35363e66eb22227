/*
 * Polls the KF status about every five seconds, but only while the pitch and roll calibration
 * control is visible. Each request goes out over the default messenger with the Eeprom record as
 * its token and carries a callback. When that callback runs, the one-shot timer is restarted, so
 * each request waits until the previous one has been answered.
 */
using System;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using GalaSoft.MvvmLight.Messaging;
using Melmevo.FileRoutines.MelmevoDataFile;
using Melmevo.VBox.Setup;

namespace Melmevo.SetupUI.VBOX3iv2
{
    /// <summary>
    /// Interaction logic for ImuCalibration.xaml
    /// </summary>
    public partial class ImuCalibration : UserControl
    {
        private Timer KfStatusTimer;
        private const int KfStatusTimerUpdate = 5000;

        public ImuCalibration()
        {
            InitializeComponent();
            // AutoReset is off, so each Start gives a single tick; the loop continues only through
            // OnKfStatusUpdated.
            KfStatusTimer = new Timer(KfStatusTimerUpdate) { AutoReset = false, Enabled = false };
            KfStatusTimer.Elapsed += KfStatusTimer_Elapsed;
        }

        ~ImuCalibration()
        {
            if (KfStatusTimer != null)
            {
                KfStatusTimer.Stop();
                KfStatusTimer.Elapsed -= KfStatusTimer_Elapsed;
            }
        }

        private void KfStatusTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            RequestKfStatusUpdate();
        }

        private void RequestKfStatusUpdate()
        {
            Messenger.Default.Send(("RequestKfStatus", (Action)OnKfStatusUpdated), VbbFile.RecordId.Eeprom);
        }

        private void OnKfStatusUpdated()
        {
            // A missing control counts as hidden, which ends the polling loop.
            if (PitchRollCalibrationControl?.IsVisible ?? false)
                KfStatusTimer.Start();
        }

        private void PitchRollCalibrationControl_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (PitchRollCalibrationControl.IsVisible)
            {
                RequestKfStatusUpdate();
            }
            else
                KfStatusTimer.Stop();
        }
    }
}
