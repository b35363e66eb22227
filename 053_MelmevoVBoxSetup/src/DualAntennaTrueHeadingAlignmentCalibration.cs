/*
 * Measures the offset between the heading in the GPS scalars record and the unit's true heading
 * during a dual antenna alignment calibration. Each live batch that carries both a
 * GpsInstantaneousScalars and a VboxTrueHeading record adds one difference sample, and any other
 * batch restarts collection through Reset. On completion the mean difference is published through
 * the MVVM Light messenger.
 */
namespace Melmevo.VBox.Setup
{
  using Comms.Serial;
  using static FileRoutines.MelmevoDataFile.VbbFile;
  using System.Collections.Generic;
  using System.Linq;

  using Core;
  using Properties;

  public class DualAntennaTrueHeadingAlignmentCalibration : DualAntennaCalibrationBase
  {
    public const int HeadingChannel = 5;

    public const int TrueHeadingChannel = 1;

    public DualAntennaTrueHeadingAlignmentCalibration(ComPort port, float initialValue, OrientationMode orientation, float minSpeedKmh, float maxSpeedKmh, float testTimeSeconds)
      : base(port, CalibrationType.TrueHeadingAlignment, initialValue, minSpeedKmh, maxSpeedKmh, testTimeSeconds)
    {
      this.Orientation = orientation;
      this.CalibrationDescription = BaseModulesResources.TrueHeadingAlignmentCalibration;
      // Sized for 100 entries per second of test time plus half a second, as in the level
      // calibration.
      this.DataForAveraging = new List<float>((int)((testTimeSeconds + 0.5) * 100));
    }

    private List<float> DataForAveraging { get; set; }

    private OrientationMode Orientation { get; set; }

    protected override void OnLiveDataUpdated()
    {
      var headingAngle = this.LiveData.DefaultIfEmpty((RecordId.Invalid, null)).Where(m => m.Item1 == RecordId.GpsInstantaneousScalars);
      var trueHeading = this.LiveData.DefaultIfEmpty((RecordId.Invalid, null)).Where(m => m.Item1 == RecordId.VboxTrueHeading);
      if (headingAngle.FirstOrDefault().Item1 != RecordId.Invalid && trueHeading.FirstOrDefault().Item1 != RecordId.Invalid)
      {
        var alginedHeading = trueHeading.FirstOrDefault().Item2[TrueHeadingChannel];
        // A single wrapping step brings the true heading into 0 to 360, so 365 becomes 5 and -10
        // becomes 350; values further out stay outside that range.
        if (alginedHeading >= 360)
        {
          alginedHeading -= 360;
        }

        if (alginedHeading < 0)
        {
          alginedHeading += 360;
        }

        // Each sample is the scalars heading minus the wrapped true heading, so 90 and 88 give 2.
        this.DataForAveraging.Add(headingAngle.FirstOrDefault().Item2[HeadingChannel] - alginedHeading);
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
      // Unlike the level calibration, the mean is sent without negation.
      GalaSoft.MvvmLight.Messaging.Messenger.Default.Send((this.CalibrationMode, RecordId.VboxTrueHeading, status == CalibrationStatusType.Complete ? this.DataForAveraging.Average() : this.InitialValue));
    }
  }
}
