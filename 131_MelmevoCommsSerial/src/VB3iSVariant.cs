using Melmevo.Comms.Serial.Properties;
using Melmevo.Core;

namespace Melmevo.Comms.Serial
{
    /// <summary>
    /// Defines the variant of VB3i-S
    /// </summary>
    public enum VB3iSVariant : byte
    {
        /// <summary>
        /// VB3i-S not connected
        /// </summary>
        [LocalizableDescription("VB3iSVariant_Unknown", typeof(Properties.Resources))]
        Unknown = 0,

        /// <summary>
        /// VB3i-S variant.
        /// </summary>
        [LocalizableDescription("VB3iSVariant_VB3iS", typeof(Properties.Resources))]
        VB3iS = 3, 

        /// <summary>
        /// VB3i-S Ruggedised variant.
        /// </summary>
        [LocalizableDescription("VB3iSVariant_VB3iSR", typeof(Properties.Resources))]
        VB3iSR = 4,

        /// <summary>
        /// VB3i-SR-L2 variant.
        /// </summary>
        [LocalizableDescription("VB3iSVariant_VB3iSRL2", typeof(Properties.Resources))]
        VB3iSRL2 = 5,

        /// <summary>
        /// Vbox Omega variant.
        /// </summary>
        [LocalizableDescription("VB3iSVariant_VBoxOmega", typeof(Properties.Resources))]
        VBoxOmega = 6,
     
        /// <summary>
        /// VB3i-SD variant.
        /// </summary>
        [LocalizableDescription("VB3iSVariant_VB3iSD", typeof(Properties.Resources))]
        VB3iSD = 7,

        /// <summary>
        /// VB3i-SDR variant.
        /// </summary>
        [LocalizableDescription("VB3iSVariant_VB3iSDR", typeof(Properties.Resources))]
        VB3iSDR = 8,

        /// <summary>
        /// VBSS100 variant.
        /// </summary>
        [LocalizableDescription("VB3iSVariant_VBSS100_V5", typeof(Properties.Resources))]
        VBSS100_V5 = 9,

        /// <summary>
        /// VBSS25 variant.
        /// </summary>
        [LocalizableDescription("VB3iSVariant_VBSS25_V2", typeof(Properties.Resources))]
        VBSS25_V2 = 10,

        /// <summary>
        /// VB3i-S Variant coming next
        /// </summary>
        [LocalizableDescription("VB3iSVariant_VB3iS_Future", typeof(Properties.Resources))]
        VB3iS_Future = 11,
    }
}
