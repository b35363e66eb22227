using Melmevo.Core;
using Melmevo.VBox.Setup.Properties;

namespace Melmevo.VBox.Setup
{
    /// <summary>
    /// An enumeration for the dgps modes supported by a vbox that has a new gps module. 
    /// </summary>
    public enum DgpsMode
    {
        /// <summary>
        /// DGPS is not in use.
        /// </summary>
        [LocalizableDescription("None", typeof(BaseModulesResources))]
        None = 0,

        /// <summary>
        /// Sbas mode where the receiver automatically decides between WAAS and EGANOS. 
        /// </summary>
        [LocalizableDescription("DgpsMode_Sbas", typeof(BaseModulesResources))]
        Sbas = 1,

        /// <summary>
        /// Rtcm mode where corrections are sent by the user to the receiver. 
        /// </summary>
        [LocalizableDescription("DgpsMode_Rtcm", typeof(BaseModulesResources))]
        Rtcm = 2,

        /// <summary>
        /// Corrections from a VBox. 
        /// </summary>
        [LocalizableDescription("DgpsMode_Melmevo", typeof(BaseModulesResources))]
        Melmevo = 3,

        /// <summary>
        /// Compact measurement record.
        /// </summary>
        [LocalizableDescription("DgpsMode_Cmr", typeof(BaseModulesResources))]
        Cmr = 4,

        /// <summary>
        /// Real Time Computer Messages (RTCM)Version 3 format.
        /// </summary>
        [LocalizableDescription("DgpsMode_RtcmV3", typeof(BaseModulesResources))]
        RtcmV3 = 5,

        /// <summary>
        /// WAAS.
        /// </summary>
        [LocalizableDescription("DgpsMode_Waas", typeof(BaseModulesResources))]
        Waas = 6,

        /// <summary>
        /// DGPS 40cm.
        /// </summary>
        [LocalizableDescription("DgpsMode_Dgps40cm", typeof(BaseModulesResources))]
        Dgps40cm = 7,

        /// <summary>
        /// DGPS 20cm.
        /// </summary>
        [LocalizableDescription("DgpsMode_Dgps20cm", typeof(BaseModulesResources))]
        Dgps20cm = 8,

        /// <summary>
        /// Base moving base.
        /// </summary>
        [LocalizableDescription("DgpsMode_MovingBaseBase", typeof(BaseModulesResources))]
        MovingBaseBase = 9,

        /// <summary>
        /// Rover moving base.
        /// </summary>
        [LocalizableDescription("DgpsMode_MovingBaseRover", typeof(BaseModulesResources))]
        MovingBaseRover = 10,

        /// <summary>
        /// Local base station, typically the same as a Melmevo Base Station.
        /// </summary>
        [LocalizableDescription("DgpsMode_LocalBaseStation", typeof(BaseModulesResources))]
        LocalBaseStation = 11,

        /// <summary>
        /// Melmevo 20cm.
        /// </summary>
        [LocalizableDescription("DgpsMode_Melmevo20cm", typeof(BaseModulesResources))]
        Melmevo20cm = 12,

        /// <summary>
        /// Topcon.
        /// </summary>
        [LocalizableDescription("DgpsMode_NTRIP", typeof(BaseModulesResources))]
        Topnet = 13,
    }
}
