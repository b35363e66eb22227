namespace Melmevo.VBox.Setup
{
    /// <summary>
    /// The VBOX 4 module (091) loads an output's saved settings into the view model it already
    /// holds, rather than making a new one.
    /// </summary>
    public partial class OutputConfigureAnalogueSettings
    {
        /// <summary>
        /// Takes the scale and offset the unit stores as the output's saved 0 V and 5 V values
        /// (as the constructors do); the channel is left to the caller, which resolves the
        /// settings' channel number against its own channel list.
        /// </summary>
        public void LoadFromSettings(VBox3AnalogueOutputDefinition settings)
        {
            if (settings.Scale != 0)
            {
                ZeroVolts = -settings.Offset / settings.Scale;
                FiveVolts = (FullScaleVolts - settings.Offset) / settings.Scale;
            }

            ResetOnSave();
        }
    }
}
