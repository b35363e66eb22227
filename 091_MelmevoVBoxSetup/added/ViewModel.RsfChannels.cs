namespace Melmevo.VBox.Setup
{
    using System.Collections.Generic;
    using System.Linq;
    using Melmevo.Comms.Serial.ComPort.ApiProtocol;
    using Melmevo.VBox.Setup.Properties;
    using static Melmevo.FileRoutines.MelmevoDataFile.VbbFile;

    /// <summary>
    /// A settings file's internal module written back to the unit (RecreateInternalModules): its
    /// channels made from the file's channel records and sent with the requests given, as
    /// RecreateCanInputModules sends the CAN input's.
    /// </summary>
    public partial class ViewModel
    {
        /// <summary>
        /// Sends the file's channels of the module to the unit; false, with the failure in
        /// errorMsg, when the unit did not take them. A module the file does not hold is left alone.
        /// </summary>
        private bool SetChannelInformation(List<(byte[] moduleId, List<byte[]> channels)> rsfModules, RecordId moduleId, ChannelRequests requests, ref string errorMsg)
        {
            var module = rsfModules.FirstOrDefault(m => (RecordId)m.moduleId[0] == moduleId);
            if (module.channels == null)
            {
                return true;
            }

            if (!Port.Api.SetChannelInformation(moduleId, module.channels.Select(c => CreateApiChannel(moduleId, c)).ToList(), requests).success)
            {
                errorMsg = CommonResources.FailedToSendDataToUnit;
                return false;
            }

            return true;
        }

        /// <summary>The channel of the module a settings file's channel record describes.</summary>
        private IApiChannel CreateApiChannel(RecordId moduleId, byte[] channel) =>
            VBoxApiChannelBase.FromRsfSettingsObject(moduleId, channel, 0);
    }
}
