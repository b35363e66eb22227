namespace Melmevo.VBox.Setup
{
    /// <summary>
    /// Builds the lap beacon and the three inputs and outputs over the current model (when the
    /// module is made and again when a settings file has replaced the model), each wired to the
    /// handler that writes its changes back into the model. The modes each offers (chosen; README):
    /// the analogue output the modes its scale is worked out for; the digital output speed (as
    /// pulses per metre), GPS synchronisation and the lap pulse; the digital input the brake
    /// trigger and the lap pulse.
    /// </summary>
    public partial class VBoxSpeedSensor5To100Hz
    {
        private void CreateProperties()
        {
            this.LapBeacon = new LapBeacon(ref this._model, this, MaximumSplitCount);
            this.LapBeacon.PropertyChanged += this.LapBeacon_PropertyChanged;

            this.AnalogueOutput = new AnalogueDigitalIO(
                new[]
                {
                    AnalogueDigitalIOMode.AnalogueSpeed,
                    AnalogueDigitalIOMode.AnalogueLateralAX,
                    AnalogueDigitalIOMode.AnalogueLongitudinalAY,
                    AnalogueDigitalIOMode.AnalogueCombined,
                    AnalogueDigitalIOMode.AnalogueVerticalAcceleration,
                    AnalogueDigitalIOMode.AnalogueStatus,
                },
                this._model.eeprom.AnalogueOutput);
            this.AnalogueOutput.PropertyChanged += this.analogueOutput_PropertyChanged;

            this.DigitalOutput = new AnalogueDigitalIO(
                new[]
                {
                    AnalogueDigitalIOMode.AnalogueSpeed,
                    AnalogueDigitalIOMode.DigitalSpeed,
                    AnalogueDigitalIOMode.GpsSync,
                    AnalogueDigitalIOMode.LapPulse,
                },
                this._model.eeprom.DigitalOutput);
            this.DigitalOutput.PropertyChanged += this.DigitalOutput_PropertyChanged;

            this.DigitalInput = new AnalogueDigitalIO(
                new[]
                {
                    AnalogueDigitalIOMode.BrakeTrigger,
                    AnalogueDigitalIOMode.LapPulse,
                },
                this._model.eeprom.DigitalInput);
            this.DigitalInput.PropertyChanged += this.DigitalInput_PropertyChanged;
        }
    }
}
