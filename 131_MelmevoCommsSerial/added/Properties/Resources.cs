using System.Globalization;
using System.Resources;

namespace Melmevo.Comms.Serial.Properties
{
    /// <summary>
    /// Strings of the serial library, read from Resources.resx in the current UI culture.
    /// </summary>
    public partial class Resources
    {
        private static ResourceManager resourceMan;
        private static CultureInfo resourceCulture;

        internal static ResourceManager ResourceManager =>
            resourceMan ?? (resourceMan = new ResourceManager("Melmevo.Comms.Serial.Properties.Resources", typeof(Resources).Assembly));

        internal static CultureInfo Culture
        {
            get => resourceCulture;
            set => resourceCulture = value;
        }

        internal static string AdasSync_AllTargets => ResourceManager.GetString("AdasSync_AllTargets", resourceCulture);
        internal static string AdasSync_Target1 => ResourceManager.GetString("AdasSync_Target1", resourceCulture);
        internal static string AdasSync_Target2 => ResourceManager.GetString("AdasSync_Target2", resourceCulture);
        internal static string AdasSync_Target3 => ResourceManager.GetString("AdasSync_Target3", resourceCulture);
        internal static string Error => ResourceManager.GetString("Error", resourceCulture);
        internal static string Information => ResourceManager.GetString("Information", resourceCulture);
        internal static string FailChecksum => ResourceManager.GetString("FailChecksum", resourceCulture);
        internal static string FailChecksumDescription => ResourceManager.GetString("FailChecksumDescription", resourceCulture);
        internal static string FailSetSecurity => ResourceManager.GetString("FailSetSecurity", resourceCulture);
        internal static string FailSetSecurityDescription => ResourceManager.GetString("FailSetSecurityDescription", resourceCulture);
        internal static string FailSetSerial => ResourceManager.GetString("FailSetSerial", resourceCulture);
        internal static string FailSetSerialDescription => ResourceManager.GetString("FailSetSerialDescription", resourceCulture);
        internal static string FailUnlock => ResourceManager.GetString("FailUnlock", resourceCulture);
        internal static string FailUnlockDescription => ResourceManager.GetString("FailUnlockDescription", resourceCulture);
        internal static string IncorrectNumberOfBytesReceived => ResourceManager.GetString("IncorrectNumberOfBytesReceived", resourceCulture);
        internal static string IncorrectResponse => ResourceManager.GetString("IncorrectResponse", resourceCulture);
        internal static string IncorrectResponseDescription => ResourceManager.GetString("IncorrectResponseDescription", resourceCulture);
        internal static string InvalidAddress => ResourceManager.GetString("InvalidAddress", resourceCulture);
        internal static string InvalidAddressDescription => ResourceManager.GetString("InvalidAddressDescription", resourceCulture);
        internal static string InvalidSectors => ResourceManager.GetString("InvalidSectors", resourceCulture);
        internal static string InvalidSectorsDescription => ResourceManager.GetString("InvalidSectorsDescription", resourceCulture);
        internal static string MemoryLocked => ResourceManager.GetString("MemoryLocked", resourceCulture);
        internal static string MemoryLockedDescription => ResourceManager.GetString("MemoryLockedDescription", resourceCulture);
        internal static string NoResponse => ResourceManager.GetString("NoResponse", resourceCulture);
        internal static string NoResponseDescription => ResourceManager.GetString("NoResponseDescription", resourceCulture);
        internal static string PortNameDoesNotExist => ResourceManager.GetString("PortNameDoesNotExist", resourceCulture);
        internal static string PortNameIsNull => ResourceManager.GetString("PortNameIsNull", resourceCulture);
        internal static string PortNotOpen => ResourceManager.GetString("PortNotOpen", resourceCulture);
        internal static string ReceiveBufferFull => ResourceManager.GetString("ReceiveBufferFull", resourceCulture);
        internal static string UnableToOpenPort => ResourceManager.GetString("UnableToOpenPort", resourceCulture);
        internal static string UnknownCommand => ResourceManager.GetString("UnknownCommand", resourceCulture);
        internal static string UnknownCommandDescription => ResourceManager.GetString("UnknownCommandDescription", resourceCulture);
        internal static string UploadLength => ResourceManager.GetString("UploadLength", resourceCulture);
        internal static string UploadLengthDescription => ResourceManager.GetString("UploadLengthDescription", resourceCulture);
        internal static string VB3iSVariant_Unknown => ResourceManager.GetString("VB3iSVariant_Unknown", resourceCulture);
        internal static string VB3iSVariant_VB3iS => ResourceManager.GetString("VB3iSVariant_VB3iS", resourceCulture);
        internal static string VB3iSVariant_VB3iSD => ResourceManager.GetString("VB3iSVariant_VB3iSD", resourceCulture);
        internal static string VB3iSVariant_VB3iSDR => ResourceManager.GetString("VB3iSVariant_VB3iSDR", resourceCulture);
        internal static string VB3iSVariant_VB3iSR => ResourceManager.GetString("VB3iSVariant_VB3iSR", resourceCulture);
        internal static string VB3iSVariant_VB3iSRL2 => ResourceManager.GetString("VB3iSVariant_VB3iSRL2", resourceCulture);
        internal static string VB3iSVariant_VB3iS_Future => ResourceManager.GetString("VB3iSVariant_VB3iS_Future", resourceCulture);
        internal static string VB3iSVariant_VBSS100_V5 => ResourceManager.GetString("VB3iSVariant_VBSS100_V5", resourceCulture);
        internal static string VB3iSVariant_VBSS25_V2 => ResourceManager.GetString("VB3iSVariant_VBSS25_V2", resourceCulture);
        internal static string VB3iSVariant_VBoxOmega => ResourceManager.GetString("VB3iSVariant_VBoxOmega", resourceCulture);
    }
}
