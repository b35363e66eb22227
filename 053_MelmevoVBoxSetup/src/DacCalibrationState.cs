namespace Melmevo.VBox.Setup
{
    using Melmevo.Core;

    /// <summary>
    /// Determines the DAC Calibration state.
    /// </summary>
    public enum DacCalibrationState
    {
        /// <summary>
        /// Not calibrating to allow the DAC to be used normally.
        /// </summary>
        NotCalibrating,

        /// <summary>
        /// As part of the calibration routine, currently waiting for the user to set all the Dac Channels set to Analogue, to output the minimum analogue value.
        /// </summary>
        WaitingForMinimumValues,

        /// <summary>
        /// As part of the calibration routine, currently waiting for the user to set all the Dac Channels set to Analogue, to output the maximum analogue value.
        /// </summary>
        WaitingForMaximumValues,

        /// <summary>
        /// As part of the calibration routine, currently waiting for the user to set all the Dac Channels set to Analogue, to output the 5 volt test value.
        /// </summary>
        WaitingForFiveVoltCheck,

        /// <summary>
        /// As part of the calibration routine, waiting for the user to cancel the calibration, clearing the the previous Dac calibration values.
        /// </summary>
        Cancelled,

        // The DAC01/DAC02 module's steps: not started (the first step starts the unit's
        // calibration mode), the outputs to be set to their maximum, the measured values to be
        // stored, the transaction to be closed.
        Start = NotCalibrating,

        SetMaximumOutput,

        Store,

        CloseTransaction,
    }
}
