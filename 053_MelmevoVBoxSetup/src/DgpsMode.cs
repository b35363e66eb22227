using Melmevo.Core;
using Melmevo.VBox.Setup.Properties;

namespace Melmevo.VBox.Setup
{
    /// <summary>
    /// An enumeration for the dgps modes supported by a vbox that has a new gps module. 
    /// </summary>
    public enum DgpsMode
    {
        // the VBOX 4 module's (091) names: the same values as the names above where they mean the same, new values otherwise (README)
        Rtcm2 = Rtcm,
        Rtk_Default = RTK,
        RtkMoving_Default = RtkMoving,
        RtkDualIMU_Default = RtkDualIMU,
        Rtcm2Moving = 64,
        Rtcm2SingleAxis = 65,
        Rtk_450_450 = 66,
        // the VBOX 3i v2 setup UI's (052) name: a new value (README)
        Uhf = 67,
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

        // Names of the GPS engine files: aliases of the modes above, and the engines' own modes (their codes are not in the tree: numbered from 14 on; Invalid is -1).
        Off = None,
        RTCM = Rtcm,
        RTCM3 = RtcmV3,
        CMR = Cmr,
        Local = LocalBaseStation,
        Ntrip = Topnet,
        Invalid = -1,
        Internal = 14,
        Wide = 15,
        CMRPlus = 16,
        Serial = 17,
        OmnistarHP = 18,
        NtripSerial = 19,
        NtripDualFreq = 20,
        NtripBale = 21,
        Neubad = 22,
        MelmevoWay = 23,
        HighAccuracy = 24,
        Crane = 25,
        Coast = 26,
        CanNtrip = 27,
        CMROutput = 28,
        CMRInput = 29,
        TopnetLegacy = 30,
        RtkFloat = 31,
        RtkFixed = 32,
        RTK = 33,
        Commercial = 34,
        // the 5-100 Hz speed sensor's modes (the unit reports each as one bit; numbered on)
        SBAS = Sbas,
        Omnistar = 35,
        Omnistar_9_6k = 36,
        Omnistar_1200 = 37,
        OmniStar_10Hz = 38,
        Omnistar_1200HP = 39,

        // the VBOX 3i robot module's robot positioning mode (numbered on)
        ElririxMode = 40,


        // the VB3i speed sensor module's RTK modes (105; it stores 6, 7 and 8 for the first three itself), numbered on
        RTKRover_RTCM2x = 41,
        RTKBase_RTCM2x = 42,
        RTK_OutputOnly = 43,
        CMRinput_RTCM2xDecode = 44,
        RTK_InputOnly = 45,
        RTKRover_NoDataOut = 46,
        RTKRover_Compressed = 47,
        RTKBase_NoDataOut = 48,
        CMRoutput = CMROutput,

        // the VBOX 3i v3 module's (050) names: the same modes as above where the name says so, new values after them otherwise (README)
        Rtcmv3 = RtcmV3,
        RTCM_V3 = RtcmV3,
        RTK_Moving = 49,
        MovingBaseRTK = 50,
        Rtk = RTK,
        RtkMoving = RTK_Moving,
        RtkDualIMU = 51,
        AuscosLataccCorrections = 52,
        BasePlusRover = 53,
        BasePlusRoverSNA58 = 54,
        Base_Rover_SNA1_4_message = 55,
        LAAS = 56,
        Melmevo_LDOC = 57,
        Melmevo_NDOC = 58,
        Melmevo_VDOC = 59,
        NTRIP = Ntrip,
        Rabbit = 60,
        SatellitePhaseCorrectionRtk = 61,
        SingleBase = 62,
        StarFire = 63,
    }
}
