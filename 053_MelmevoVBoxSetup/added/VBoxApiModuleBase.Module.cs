using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using Melmevo.Comms.Serial.ComPort.ApiProtocol;
using Melmevo.Core.Win;

namespace Melmevo.VBox.Setup
{
    /// <summary>
    /// The API module as the set-up modules list it (<see cref="IVBoxApiModule"/>, the VBOX 3i v3
    /// and VBOX 4 modules' module lists): found or not, its live preview, its channels reset, sent
    /// over CAN, cleared or loaded from a settings file, and written to the unit through the
    /// unit's API (<see cref="IVBoxApi.UpdateChannels"/>).
    /// </summary>
    public abstract partial class VBoxApiModuleBase : IVBoxApiModule
    {
        private ICommand reset;
        private ICommand sendOverCan;

        /// <summary>True when the unit did not find the module.</summary>
        public bool NotFound => ResponseCode == Comms.Serial.ComPort.ApiProtocol.ResponseCode.NoUnitFound;

        public Comms.Serial.ComPort.ApiProtocol.ResponseCode ApiCode => ResponseCode;

        /// <summary>A module with channels can show their live values.</summary>
        public virtual bool SupportsPreview => Channels.Count > 0;

        /// <summary>Puts every channel back to its defaults and writes them to the unit.</summary>
        public ICommand Reset => reset ?? (reset = new MelmevoCommand(_ =>
        {
            foreach (var channel in Channels)
            {
                channel.Reset(VbbId, ChannelsAreAlwaysLogged);
            }
            WriteSettings();
        }));

        /// <summary>Sends every usable channel over CAN and writes them to the unit.</summary>
        public ICommand SendOverCan => sendOverCan ?? (sendOverCan = new MelmevoCommand(_ =>
        {
            foreach (var channel in Channels.Where(c => c.IsUsable))
            {
                channel.IsBeingSentOverCan = true;
            }
            WriteSettings();
        }));

        /// <summary>No channel is logged (unless the unit always logs them), sent over CAN or over serial.</summary>
        public void ClearLogChannelsCanAndSerialStatus()
        {
            foreach (var channel in Channels)
            {
                if (!ChannelsAreAlwaysLogged)
                {
                    channel.IsBeingLogged = false;
                }
                channel.IsBeingSentOverCan = false;
                channel.IsBeingSentOverSerial = false;
            }
        }

        /// <summary>Each channel, in order, takes the file's channel: name, units, scale, offset and where it goes.</summary>
        public void LoadRcfSettings(FileRoutines.RcfInternalVci settings)
        {
            for (int i = 0; i < Channels.Count && i < (settings.Channels?.Length ?? 0); i++)
            {
                var channel = Channels[i];
                var saved = settings.Channels[i];
                channel.Name = saved.Name;
                channel.Units = saved.Units;
                channel.Scale = saved.Scale;
                channel.Offset = saved.Offset;
                channel.IsBeingLogged = ChannelsAreAlwaysLogged || (saved.Status & (ushort)ChannelStatusBits.LogRequired) != 0;
                channel.IsBeingSentOverCan = saved.IsSendOverCan;
                channel.IsBeingSentOverSerial = saved.IsSendOverSerial;
            }
        }

        /// <summary>Each channel takes its bit (bit n for channel n) of the file's logged, serial and CAN masks.</summary>
        public void LoadRcfSettings(FileRoutines.RcfModule settings)
        {
            for (int i = 0; i < Channels.Count && i < 32; i++)
            {
                Channels[i].IsBeingLogged = ChannelsAreAlwaysLogged || (settings.LogStatus & (1 << i)) != 0;
                Channels[i].IsBeingSentOverSerial = (settings.SerialStatus & (1 << i)) != 0;
                Channels[i].IsBeingSentOverCan = (settings.SendOverCanStatus & (1 << i)) != 0;
            }
        }

        /// <summary>
        /// The module as a settings file holds it: [module id, unit type high and low byte, serial
        /// number (4 bytes, high byte first)], then each channel's settings
        /// (<see cref="VBoxApiChannelBase.FromRsfSettingsObject"/>'s layout).
        /// </summary>
        public (byte[] seedsMessage, List<byte[]> moduleMessages) ToRsfSettingsObject() =>
            (new[] { (byte)VbbId, (byte)(UnitType >> 8), (byte)UnitType, (byte)(SerialNumber >> 24), (byte)(SerialNumber >> 16), (byte)(SerialNumber >> 8), (byte)SerialNumber },
             Channels.Select(c => c.ToRsfSettingsObject()).ToList());

        /// <summary>The channels' live values, in channel order; null clears them.</summary>
        public virtual void UpdatePreview(List<float> data, bool subjectRtkIsFixed = false)
        {
            for (int i = 0; i < Channels.Count; i++)
            {
                Channels[i].LiveData = data != null && i < data.Count ? data[i] : (double?)null;
            }
        }

        /// <summary>Writes the module's channels to the unit.</summary>
        public virtual void WriteSettings()
        {
            VBoxApi?.UpdateChannels(VbbId, Channels.Cast<IApiChannel>().ToList());
        }

        public virtual void Dispose()
        {
        }
    }
}
