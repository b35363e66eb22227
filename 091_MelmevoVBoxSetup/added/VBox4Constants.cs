using System;
using System.Windows.Threading;
using GalaSoft.MvvmLight.Messaging;
using Melmevo.Core;
using Melmevo.VBox.Setup.Properties;

namespace Melmevo.VBox.Setup
{
    /// <summary>The unit's default CAN output messages that the module handles by number.</summary>
    internal static class CanDefaultValues
    {
        /// <summary>The third output message, 0x313, which carries the Kalman filter's attitude.</summary>
        public const uint DefaultOutputMessageNumber_3 = 0x313;
    }

    /// <summary>The image's on/off settings stored as numbers (the IMU integration's Enabled, RoofMount).</summary>
    internal static class EepromStatus
    {
        public const float Disable = 0f;
    }

    /// <summary>
    /// The IMU integration settings' status bits: bit 1 (2) is the noisy IMU option the robot
    /// modes set; Use, the IMU in use, is bit 2 (chosen; no file gives it, README).
    /// </summary>
    [Flags]
    internal enum ImuIntegration_Bits
    {
        Use = 0x04,
    }

    /// <summary>The Septentrio GNSS engine's revision, read on the unit's port before (VBOX 4 sub-type 101).</summary>
    internal static class Septentrio
    {
        public static GpsEngineType GetRevision(MelmevoGpsModule vbox, ref string gpsRevision)
        {
            gpsRevision = BaseModulesResources.Revision + " : " + (string.IsNullOrEmpty(gpsRevision) ? BaseModulesResources.Unavailable : gpsRevision);
            return GpsEngineType.Unknown;
        }
    }

    /// <summary>Information about the GNSS settings shown to the user.</summary>
    internal static class VBoxGpsInformationMessages
    {
        public static void ShowInformationMessage(string message) => Messenger.Default.Send(ShowUserPromptMessage.Create(Resources.Information, message));
    }

    /// <summary>
    /// Asks the view whether the user has channels modified and not yet written; the view answers
    /// through the callback, with the parameter it was given.
    /// </summary>
    public class CheckForModifiedChannelsMessage
    {
        private CheckForModifiedChannelsMessage(Action<object, bool> callback, object parameter)
        {
            this.Callback = callback;
            this.Parameter = parameter;
        }

        public Action<object, bool> Callback { get; }

        public object Parameter { get; }

        public static CheckForModifiedChannelsMessage Create(Action<object, bool> callback, object parameter) => new CheckForModifiedChannelsMessage(callback, parameter);
    }

    public partial class ViewModel
    {
        /// <summary>
        /// The output message of the identifier given is taken out of use (the 0x313 and 0x323
        /// messages are standard 11-bit ones); byteSwap asks for the Motorola copy.
        /// </summary>
        private void DisableCanId(int recordId, bool byteSwap = false) => this.DisableCanId(recordId, false, byteSwap ? DataSource.ByteOrder.Motorola : DataSource.ByteOrder.Intel);

        private void DisableCanId(uint identifier, bool isExtended, DataSource.ByteOrder byteOrder) => this.DisableCanId((int)identifier, isExtended, byteOrder);
    }
}

namespace Melmevo.VBox.Setup
{
    /// <summary>
    /// The level output's status flags: bit 0 marks a channel chosen for it (as OutputConfigure
    /// sets it when the channel number is not 255).
    /// </summary>
    internal static class OutputConfigureStatus
    {
        public const byte ChannelRequired = 0x01;
    }
}
