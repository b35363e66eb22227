using System.Windows.Input;

namespace Melmevo.VBox.Setup
{
    /// <summary>
    /// The dual antenna settings' commands once a settings file is taken (the VBOX 4 module's
    /// form): their states are asked again of the command manager, on the UI thread it runs on.
    /// </summary>
    internal static class DualAntennaSettingsExtensions
    {
        internal static void SetPreviewCommands(this DualAntennaSettingsBase dualAntenna, DualAntennaSettings settings)
        {
            foreach (var command in new[] { settings.Calibrate, settings.AddLeverArmOffset, settings.RemoveLeverArmOffset, settings.ResetCalibrationData, settings.CancelCalibration })
            {
                (command as Melmevo.Core.Win.MelmevoCommand)?.RaiseCanExecuteChanged();
            }
        }
    }
}
