/*
 * Collects the pitch or roll reading from each live VboxTrueHeading record while a dual antenna
 * level calibration runs, then publishes a bias through the MVVM Light messenger when it ends. A
 * batch without that record restarts collection through Reset, and OnCalibrationReset empties the
 * collected samples.
 */
namespace Melmevo.VBox.Setup
{
  using static FileRoutines.MelmevoDataFile.VbbFile;
  using System.Collections.Generic;
  using System.Linq;
  using System.Windows;
  using Comms.Serial;
  using Properties;

  /// <summary>
  /// Set the pitch or roll bias of the unit depending on the orientation.
  /// </summary>
  public class DualAntennaPitchRollLevelCalibration : DualAntennaCalibrationBase
  {
    private const int PitchChannel = 6;

    private const int RollChannel = 7;

    public DualAntennaPitchRollLevelCalibration(
ComPort port, float initialValue, OrientationMode orientation, float minSpeedKmh, float maxSpeedKmh, float testTimeSeconds)
      : base(port, CalibrationType.PitchRollLevel, initialValue, minSpeedKmh, maxSpeedKmh, testTimeSeconds)
    {
      this.Orientation = orientation;
      // Capacity allows 100 entries per second of test time plus half a second, so 10 seconds
      // gives (10 + 0.5) * 100 = 1050.
      this.DataForAveraging = new List<float>((int)((testTimeSeconds + 0.5) * 100));
      this.CalibrationDescription = this.Orientation == OrientationMode.Pitch ? BaseModulesResources.PitchLevelCalibration : BaseModulesResources.RollLevelCalibration;
    }

    private List<float> DataForAveraging { get; set; }

    private OrientationMode Orientation { get; set; }

    protected override void OnLiveDataUpdated()
    {
      // DefaultIfEmpty supplies an Invalid placeholder when LiveData is empty, so FirstOrDefault
      // below still yields a tuple, and that tuple fails the VboxTrueHeading check.
      var pitchAndRoll = this.LiveData.DefaultIfEmpty((RecordId.Invalid, null)).Where(m => m.Item1 == RecordId.VboxTrueHeading);
      if (pitchAndRoll.FirstOrDefault().Item1 == RecordId.VboxTrueHeading)
      {
        this.DataForAveraging.Add(this.Orientation == OrientationMode.Pitch ? pitchAndRoll.FirstOrDefault().Item2[PitchChannel] : pitchAndRoll.FirstOrDefault().Item2[RollChannel]);
      }
      else
      {
        this.Reset();
      }
    }

    protected override void OnCalibrationReset()
    {
      this.DataForAveraging.Clear();
    }

    protected override void OnCalibrationEnd(CalibrationStatusType status)
    {
      // A complete run sends the negated mean, so a mean of 0.4 sends -0.4; any other status sends
      // InitialValue back unchanged.
      GalaSoft.MvvmLight.Messaging.Messenger.Default.Send((this.CalibrationMode, RecordId.VboxTrueHeading, status == CalibrationStatusType.Complete ? -this.DataForAveraging.Average() : this.InitialValue));
    }
  }
}
