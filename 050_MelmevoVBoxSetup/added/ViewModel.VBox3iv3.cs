using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Melmevo.Comms.Serial.ComPort.ApiProtocol;
using Melmevo.Utilities;
using RecordId = Melmevo.FileRoutines.MelmevoDataFile.VbbFile.RecordId;

namespace Melmevo.VBox.Setup
{
    /// <summary>
    /// Members of the view model that its files call and none holds (the rest are held by the
    /// files under other names and joined at their callers): written from the callers, after the
    /// VBOX 4 module (091) and the set-up core's robot rules (053's RobotSetup) where they hold
    /// the same rule.
    /// </summary>
    public partial class ViewModel
    {
        /// <summary>The descriptions of the settings the robot modes rest on.</summary>
        private static class RobotSettings
        {
            public static string GetRobotSettingToCheckDescription(RobotSettingToCheck setting) => Melmevo.Core.Extensions.LocalisedString(setting);
        }

        /// <summary>
        /// The unit's CAN output messages that carry the IMU's data: those with the IMU output
        /// identifiers 0x600 to 0x603 by default (as the VBOX 4 image's; chosen, README).
        /// </summary>
        public IEnumerable<StandardCanOutputChannel> ImuCanOutput => VBoxCan?.Output.Where(c => c.DefaultIdentifier >= 0x600 && c.DefaultIdentifier <= 0x603);

        /// <summary>True when the unit's API lists the attitude sensor's record.</summary>
        public bool ImuAttitudeAvailable => modules?.Any(m => m.VbbId == VBoxApi.AttitudeSensorVbbId) ?? false;

        /// <summary>True while the unit streams its data, as it did before a write of its settings.</summary>
        private bool IsContinuousOutput => Port?.IsReceivingComms ?? false;

        /// <summary>
        /// Writes the settings image to the unit (the robot set-up's write): the written image
        /// becomes the baseline, the local datum survey follows when asked for, and the unit
        /// streams again when it did before.
        /// </summary>
        private void UpdateEepromTask(bool isContinuousOutput, bool localDatumSurveyRequired)
        {
            if (UpdateUnitEeprom(null, false))
            {
                SetOriginalEeprom(GetEepromDataAsByteList().ToArray());
                UpdateOldRobotMode();
                if (localDatumSurveyRequired)
                {
                    LocalDatumSurvey.Execute("localcoordinates");
                }
            }

            if (isContinuousOutput)
            {
                Port.SetQuiet_StandardProtocol(false, false);
            }

            PreventAutoUpdateOfSettingsToUnit = false;
            IsBusy = false;
        }

        /// <summary>
        /// Takes the robot mode as the unit's settings now give it (the change the user let stand)
        /// as the new baseline; false only takes the present mode.
        /// </summary>
        private void UpdateOldRobotMode(bool followUnitSettings)
        {
            if (followUnitSettings)
            {
                CheckInitalSettings();
            }
            else
            {
                UpdateOldRobotMode();
            }
        }

        // The ABD robot configurations stored as modes 4 (vehicle with pedestrian), 5 and 6
        // (pedestrian target), checked by the set-up core's robot rules.
        private (RobotMode robotMode, RobotSubMode subMode, RobotVehicleType vehicleType) VehiclePedestrianConfiguration() =>
            RobotSetup.CheckForAbd(4f, this, null, false);

        private (RobotMode robotMode, RobotSubMode subMode, RobotVehicleType vehicleType) CheckAbd() =>
            RobotSetup.CheckForAbd(5f, this, null, false);

        private (RobotMode robotMode, RobotSubMode subMode, RobotVehicleType vehicleType) PedestrianTargetConfiguration() =>
            RobotSetup.CheckForAbd(6f, this, null, false);

        /// <summary>Saves the ADAS and robot settings for the pedestrian target to an ADAS settings file.</summary>
        private void ExecuteSaveSetupForAbdPedestrianTarget(object param)
        {
            new RcfFile().SaveAdasSettings(this, OnSettingsSaved);
        }

        /// <summary>
        /// Keeps the pass-through slot in the settings image and the sources' usage flags in step
        /// with the channel (as the VBOX 4 module's handler).
        /// </summary>
        private void CanPassThroughChannel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (sender is CanPassThroughChannel channel)
            {
                var i = CanPassThrough.Channels.IndexOf(channel);
                switch (e.PropertyName)
                {
                    case nameof(channel.Identifier):
                        RaisePropertyChanged(nameof(CanTxIdentifierChanged));
                        _model.eeprom.CanPassThrough[i].CanId.Id = channel.Identifier;
                        break;
                    case nameof(channel.IsExtended):
                        RaisePropertyChanged(nameof(CanTxIdentifierChanged));
                        UpdateCanBusUsage();
                        _model.eeprom.CanPassThrough[i].CanId.Extended = channel.IsExtended;
                        break;
                    case nameof(channel.IsInUse):
                        RaisePropertyChanged(nameof(CanTxIdentifierChanged));
                        UpdateCanBusUsage();
                        _model.eeprom.CanPassThrough[i].CanId.Enabled = channel.IsInUse;
                        RecalculateSourcesInUse(0, channel.IsInUse, channel.Channel0, channel.OldChannel0, i);
                        RecalculateSourcesInUse(1, channel.IsInUse, channel.Channel1, channel.OldChannel1, i);
                        break;
                    case nameof(channel.Channel0):
                        _model.eeprom.CanPassThrough[i].Channel[0] = AvailableChannel.GetChannel_tFromAvailableChannel(channel.Channel0);
                        RecalculateSourcesInUse(0, channel.IsInUse, channel.Channel0, channel.OldChannel0, i);
                        break;
                    case nameof(channel.Channel1):
                        _model.eeprom.CanPassThrough[i].Channel[1] = AvailableChannel.GetChannel_tFromAvailableChannel(channel.Channel1);
                        RecalculateSourcesInUse(1, channel.IsInUse, channel.Channel1, channel.OldChannel1, i);
                        break;
                }

                AreRobotModeSettingsStillOk(RobotSettingToCheck.CanPassThrough);
            }
        }

        /// <summary>The channels whose status the unit knows (the unknown bit clear).</summary>
        private static IList<(string EmbeddedName, string DisplayedName, float MaxValue, float MinValue, ChannelStatusBits ChannelStatusBits, byte[] Data)> GetKnownChannels(
            IEnumerable<(string EmbeddedName, string DisplayedName, float MaxValue, float MinValue, ChannelStatusBits ChannelStatusBits, byte[] Data)> channels) =>
            channels.Where(c => !c.ChannelStatusBits.HasFlag(ChannelStatusBits.Unknown)).ToList();

        /// <summary>
        /// Puts the channel the unit took into the module's cached channels, at the channel's index.
        /// </summary>
        private void UpdateChannelCache(RecordId moduleId, byte index, IVBoxApiChannel channel)
        {
            if (AvailableChannelsCache.TryGetValue(moduleId, out var channels) && index < channels.Count)
            {
                var apiChannel = (IApiChannel)channel;
                channels[index] = (apiChannel.Name, apiChannel.Units, (float)apiChannel.Scale, (float)apiChannel.Offset, ApiFrames.Status(apiChannel), apiChannel.ExtraInformation);
            }
        }

        /// <summary>
        /// True for the modules the user calibrates through the unit (the serial IMUs, whose
        /// pitch and roll are calibrated).
        /// </summary>
        private static bool HasCalibrationSupport(KeyValuePair<RecordId, (ResponseCode responseCode, ushort serialNumber, int moduleNumber, System.Version version, byte moduleType)> module) =>
            module.Key == RecordId.SerialImu || module.Key == RecordId.SerialImu05;
    }
}
