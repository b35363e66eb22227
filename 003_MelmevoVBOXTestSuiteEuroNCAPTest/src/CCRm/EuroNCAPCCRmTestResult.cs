namespace Melmevo.VBOXTestSuite.EuroNCAPTest.CCRm
{
  using System;
  using Core;
  using DataSource;
  using PluginBase;

  /// <summary>
  /// A class that holds the test result for this test
  /// </summary>
  public class EuroNCAPCCRmTestResult : EuroNCAPTestResultBase
  {
    /// <summary>
    /// The target vehicle constant speed in kmh
    /// </summary>
    private const double TargetVehicleConstantSpeedInKmh = 20;
    
    /// <summary>
    /// This backs the result column; the FCW handler and TAEB end write it through the property.
    /// </summary>
    private SpeedKilometresPerHour? evtSpeedVar;

    /// <summary>
    /// This holds the deviation from TAEB start until TAEB end publishes it.
    /// </summary>
    private SpeedKilometresPerHour? evtSpeedVarTemp;

    /// <summary>
    /// Gets or sets result column EVT (Ego Vehicle Test) speed value at Impact (or at moment the collision would have occurred).
    /// </summary>
    [LocalizableDescription(nameof(Properties.Resources.EVTSpeedColumnCaption), typeof(Properties.Resources))]
    [Melmevo.VBOXTestSuite.PluginBase.MultipleRunsTest.ResultColumn(hideByDefault: false)]
    public SpeedKilometresPerHour? EVTSpeedVar
    {
      get => this.evtSpeedVar;
      set
      {
        // Notifies only on a real change, which avoids redundant refreshes of the result column.
        if (this.evtSpeedVar != value)
        {
          this.evtSpeedVar = value;
          this.OnPropertyChanged(nameof(this.EVTSpeedVar));
        }
      }
    }
    
    /// <inheritdoc />
    protected internal override void TAEBStartReached(EuroNCAPLineResultBase lineResult)
    {
      base.TAEBStartReached(lineResult);
      // Takes the target speed range seen since the start of the test. The .Value assumes the
      // min/max pair is present at TAEB start.
      var (min, max) = lineResult.GetMinMaxValueFromStartOfTest("TargetSpd").Value;

      // Records whichever extreme lies further from 20 km/h. For example, min 19.4 and max 20.8
      // give distances 0.6 and 0.8, so 0.8 is kept.
      var maxDistance = Math.Abs(TargetVehicleConstantSpeedInKmh - max);
      var minDistance = Math.Abs(TargetVehicleConstantSpeedInKmh - min);
      if (minDistance > maxDistance)
      {
        // This is held back in a temporary field and is only published to the column when TAEB end
        // is reached.
        this.evtSpeedVarTemp = minDistance;
      }
      else
      {
        this.evtSpeedVarTemp = maxDistance;
      }
    }

    /// <inheritdoc />
    internal override void RecievedFCWSignal(EuroNCAPLineResultBase lineResult)
    {
      base.RecievedFCWSignal(lineResult);
      // This is the same deviation calculation as at TAEB start, but it is taken at the FCW signal
      // and stored through the property so that change notification fires.
      var (min, max) = lineResult.GetMinMaxValueFromStartOfTest("TargetSpd").Value;

      var maxDistance = Math.Abs(TargetVehicleConstantSpeedInKmh - max);
      var minDistance = Math.Abs(TargetVehicleConstantSpeedInKmh - min);

      if (minDistance > maxDistance)
      {
        this.EVTSpeedVar = minDistance;
      }
      else
      {
        this.EVTSpeedVar = maxDistance;
      }
    }

    /// <inheritdoc />
    protected override void OnValidateResult()
    {
      base.OnValidateResult();
      // A null value means no deviation was recorded, so the run is not failed. Only a deviation
      // strictly above 1 km/h marks the column as failed; exactly 1 passes.
      if (this.EVTSpeedVar != null && this.EVTSpeedVar.Value > 1)
      {
        base.AddFailedColumn(nameof(this.EVTSpeedVar));
      }
    }

    /// <inheritdoc />
    protected internal override void TAEBEndReached(EuroNCAPLineResultBase lineResult)
    {
      base.TAEBEndReached(lineResult);
      // Publishes the deviation captured at TAEB start through the property, so that change
      // notification fires. The temporary value is then cleared so the next run cannot reuse it.
      this.EVTSpeedVar = this.evtSpeedVarTemp;
      this.evtSpeedVarTemp = null;
    }
  }
}
