namespace Melmevo.VBox.Setup
{
    using System.Collections.Generic;
    using Melmevo.VBox.Setup.Eeprom;

    /// <summary>
    /// Members of the view model's CAN and ADAS code that none of the module's files holds,
    /// written from their callers.
    /// </summary>
    public partial class ViewModel
    {
        /// <summary>
        /// The CAN bus's bit rate in kbit/s, from the VCI 1 port's timing registers as the module's
        /// CAN output reads them (ViewModel.VBoxCan.cs).
        /// </summary>
        private double GetCANBitRateForCanUsage() =>
            System.Math.Round((1000000.0 / (4 + (2 * this._model.eeprom.CanBusSettings.Vci1BaudRate.Btr0) + (1 * (8 + this._model.eeprom.CanBusSettings.Vci1BaudRate.Btr1)))) / 1000);

        /// <summary>The channel offered for the outputs that a CAN pass-through channel of the image names.</summary>
        private AvailableChannel GetOneChannelForCanUsage(ChannelInfo_t channel) => AvailableChannel.GetAvailableChannelFromChannelInfo_t(this.AvailableChannels, channel);

        /// <summary>
        /// After a settings write the ADAS settings written are the new baseline: the old settings
        /// follow them when they changed, and the data the ADAS object compares against is the image's.
        /// </summary>
        private void CopyAdasOldSettings(bool hasChanged, ref IAdasV2 adasRef, List<byte> adasCanData, List<byte> adasData)
        {
            if (hasChanged)
            {
                adasRef.Adas.UpdateOldSettings();
            }

            adasRef.Adas.SetDataAtCreation(this._model.eeprom.AdasSettings);
        }
    }
}

namespace Melmevo.VBox.Setup
{
    using Melmevo.FileRoutines;

    /// <summary>The ADAS settings rebuilt with no lane data from a settings file (after the unit's defaults are restored).</summary>
    public partial class ViewModel
    {
        private void RecreateAdas() => this.RecreateAdas(null);
    }

    /// <summary>
    /// A line of the ADAS line settings (its file and definition) read by its lane details: the
    /// definition's lane type and expected start point.
    /// </summary>
    internal static class AdasLineExtensions
    {
        extension((string FilePath, LaneDefinition Line) line)
        {
            public LaneDefinition LaneDetails => line.Line;
        }
    }
}
