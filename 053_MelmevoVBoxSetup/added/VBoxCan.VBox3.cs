namespace Melmevo.VBox.Setup
{
  using System;

  /// <summary>
  /// The VBOX III module's form: its CAN bus configuration is held in the settings image that the
  /// module writes back itself, so no separate address of it is given.
  /// </summary>
  public partial class VBoxCan
  {
    public VBoxCan(SpeedSensorModule vbox, Action checkLogEnabledStatus, Func<CanBusType, bool> isInUseEnabled, CanChipType canChipType, double clockRateMhz, byte btr0, byte btr1, NumberOfSamples numberOfSamples, CanBusConfiguration? canBusConfig, uint identifier1, bool identifier1InUse, uint identifier2, bool identifier2InUse, uint identifier3, bool identifier3InUse, uint identifier4, bool identifier4InUse, uint identifier5, bool identifier5InUse, StandardCanOutputChannel[] extraChannels)
      : this(vbox, checkLogEnabledStatus, isInUseEnabled, canChipType, clockRateMhz, btr0, btr1, numberOfSamples, canBusConfig, null, identifier1, identifier1InUse, identifier2, identifier2InUse, identifier3, identifier3InUse, identifier4, identifier4InUse, identifier5, identifier5InUse, extraChannels)
    {
    }
  }
}
