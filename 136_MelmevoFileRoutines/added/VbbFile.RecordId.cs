namespace Melmevo.FileRoutines.MelmevoDataFile
{
    public partial class VbbFile
    {
        /// <summary>
        /// The ids of the records in a .vbb file: channel group ids (numbered as VbbRecordId_t,
        /// the module id of a ChannelKey sits in its second byte) and the record type bytes that
        /// start each record in the file.
        /// </summary>
        public enum RecordId : byte
        {
            // the VBOX 4 module's (091) names: the same values as the names above where they mean the same, new values otherwise (README)
            Imu = SerialImu,
            Imu05 = SerialImu05,
            GpsEngine = Gnss,
            Arinc429StandardChannels = 150,
            Attitude = 151,
            CanInput = 152,
            ExternalCH1 = 153,
            ExternalCH3 = 154,
            ExternalGnssCan02 = 155,
            ImuOutput = 156,
            KalmanFilter = Kalmanfilter1,
            IndicatorLights = 157,
            MFD = 158,
            MFDUnit = 159,
            MainInputModule = 160,
            Module_CanHubVct22_Tp3 = 161,
            SensorInputModule = 162,
            SlipAngle = 163,
            VBoxCAN2 = 164,
            VBoxCanHub = 165,
            VBoxDevice_Tpro3USB = 166,
            VBoxDisplay = 167,
            VBoxDisplay2 = 168,
            VBoxMeasurements = 169,
            VBoxMfdTouch = 170,
            VVInherComms = 171,
            VVIntComms = 172,
            VVRoadsterCanAdaptor = 173,
            WideBandHr = 174,
            /// <summary>No record (a channel that belongs to no module).</summary>
            [RecordId(ModifibleSettings.None, null, "None")]
            None = 0,
            [RecordId(ModifibleSettings.None, new[] { UIChannelGroup.Preview }, "GNSS")]
            Gnss = 1,
            [RecordId(ModifibleSettings.NameAndUnits | ModifibleSettings.Log | ModifibleSettings.SendOverCan, new[] { UIChannelGroup.Preview }, "Analogue inputs")]
            Analogues = 2,
            [RecordId(ModifibleSettings.NameAndUnits | ModifibleSettings.Log, new[] { UIChannelGroup.Preview }, "CAN")]
            Can02_1 = 10,
            [RecordId(ModifibleSettings.NameAndUnits | ModifibleSettings.Log, new[] { UIChannelGroup.Preview }, "CAN FD 1")]
            CanFD_1 = 11,
            [RecordId(ModifibleSettings.NameAndUnits | ModifibleSettings.Log, new[] { UIChannelGroup.Preview }, "CAN FD 2")]
            CanFD_2 = 12,
            Can1_FD_Setup = CanFD_1,
            Can2_FD_Setup = CanFD_2,
            // the VBOX's own CAN bus (its internal CAN02), as the set-up views tell it from an
            // external CAN02 module
            InternalCan = Can02_1,
            [RecordId(ModifibleSettings.Log, new[] { UIChannelGroup.Preview }, "Dual antenna")]
            DualAntennaValues = 14,
            [RecordId(ModifibleSettings.Log, new[] { UIChannelGroup.Preview }, "GNSS extra")]
            GnssExtra = 20,
            [RecordId(ModifibleSettings.None, null, "GNSS event")]
            GnssEvent = 21,
            [RecordId(ModifibleSettings.None, null, "Pre KF")]
            PreKalmanFilterValues = 22,
            [RecordId(ModifibleSettings.Log, new[] { UIChannelGroup.ADAS }, "ADAS subject")]
            AdasSubject = 30,
            [RecordId(ModifibleSettings.Log, new[] { UIChannelGroup.ADAS }, "ADAS target 1")]
            AdasTarget1 = 31,
            [RecordId(ModifibleSettings.Log, new[] { UIChannelGroup.ADAS }, "ADAS target 2")]
            AdasTarget2 = 32,
            [RecordId(ModifibleSettings.Log, new[] { UIChannelGroup.ADAS }, "ADAS target 3")]
            AdasTarget3 = 33,
            [RecordId(ModifibleSettings.Log, new[] { UIChannelGroup.ADAS }, "ADAS static target 1")]
            AdasStaticTarget1 = 34,
            [RecordId(ModifibleSettings.Log, new[] { UIChannelGroup.ADAS }, "ADAS static target 2")]
            AdasStaticTarget2 = 35,
            [RecordId(ModifibleSettings.Log, new[] { UIChannelGroup.ADAS }, "ADAS static target 3")]
            AdasStaticTarget3 = 36,
            [RecordId(ModifibleSettings.Log, new[] { UIChannelGroup.ADAS }, "ADAS subject lane P1")]
            AdasLineSubjectP1 = 37,
            [RecordId(ModifibleSettings.Log, new[] { UIChannelGroup.ADAS }, "ADAS subject lane P2")]
            AdasLineSubjectP2 = 38,
            [RecordId(ModifibleSettings.Log, new[] { UIChannelGroup.ADAS }, "ADAS subject lane P3")]
            AdasLineSubjectP3 = 39,
            [RecordId(ModifibleSettings.Log, new[] { UIChannelGroup.ADAS }, "ADAS target 1 lane P1")]
            AdasLineTarget1P1 = 40,
            [RecordId(ModifibleSettings.Log, new[] { UIChannelGroup.ADAS }, "ADAS target 2 lane P1")]
            AdasLineTarget2P1 = 41,
            [RecordId(ModifibleSettings.Log, new[] { UIChannelGroup.ADAS }, "ADAS target 3 lane P1")]
            AdasLineTarget3P1 = 42,
            [RecordId(ModifibleSettings.Log, new[] { UIChannelGroup.ADAS }, "ADAS sign posts")]
            AdasSignPosts = 43,
            [RecordId(ModifibleSettings.Log, new[] { UIChannelGroup.External }, "IMU")]
            SerialImu = 60,
            [RecordId(ModifibleSettings.Log, new[] { UIChannelGroup.External }, "IMU05")]
            SerialImu05 = 61,
            [RecordId(ModifibleSettings.NameAndUnits | ModifibleSettings.Log, new[] { UIChannelGroup.External }, "Weather station")]
            WeatherStation = 62,
            [RecordId(ModifibleSettings.NameAndUnits | ModifibleSettings.Log, new[] { UIChannelGroup.External }, "Steering wheel sensor")]
            SteeringWheelSensor = 63,
            [RecordId(ModifibleSettings.NameAndUnits | ModifibleSettings.Log, new[] { UIChannelGroup.External }, "Wheel speed")]
            WheelSpeed = 64,
            [RecordId(ModifibleSettings.NameAndUnits | ModifibleSettings.Log, new[] { UIChannelGroup.External }, "Sound meter 1")]
            SoundMeter_Module1 = 65,
            [RecordId(ModifibleSettings.NameAndUnits | ModifibleSettings.Log, new[] { UIChannelGroup.External }, "Sound meter 2")]
            SoundMeter_Module2 = 66,
            // ids 80 to 95 are external modules (RecordIdExtensionMethods.IsExternalModule)
            // The session manager names the module groups of VBO files by their module type; the
            // ones that are groups above share their number (and description). The group numbers of
            // the slip angle, torque gradient and spring damper modules are not in the tree.
            [RecordId(ModifibleSettings.NameAndUnits | ModifibleSettings.Log, new[] { UIChannelGroup.Preview }, "CAN")]
            CAN02Type = Can02_1,
            [RecordId(ModifibleSettings.Log, new[] { UIChannelGroup.External }, "IMU")]
            InertialSensorTypeV2 = SerialImu,
            [RecordId(ModifibleSettings.Log, new[] { UIChannelGroup.Preview }, "Dual antenna")]
            AdvancedDualAntennaPosition = DualAntennaValues,
            [RecordId(ModifibleSettings.NameAndUnits | ModifibleSettings.Log | ModifibleSettings.SendOverCan, new[] { UIChannelGroup.Preview }, "Analogue inputs")]
            AnalogueDigitalInputtType = Analogues,
            Debug = 100,
            End = 101,
            // record type bytes that start each record of the file
            ChannelInformation = 0xF0,
            ChannelGroup = 0xF1,
            GroupInformation = 0xF2,
            Dictionary = 0xF3,
            BinaryDataBlock = 0xF4,
            Sample = 0xFF,

            // Record ids the set-up program's modules name whose numbers are not in the tree: numbered from 200 on; Invalid (no record) is 0xEF.
            NotSet = None,
            Vbox = 200,
            VboxTrueHeading = 201,
            Gps4 = 202,
            Gps4v3 = 203,
            VelocityVbox = 204,
            vehModule = 205,
            RT_ACQ_GNSS_VBOX_MODULE = 206,
            GpsInstantaneousScalars = 207,
            FMUX = 208,
            CanModuleRoofMountImu_Internal = 209,
            CanModuleRoofMountImu04_Internal = 210,
            AnalogueInputBoard = 211,
            [RecordId(ModifibleSettings.None, null, "Trigger")]
            Trigger = 212,
            Invalid = 0xEF,
            // The module ids of the VBOX 3i v3 module (050) that the first list lacks. "No module"
            // is None under its names there; the serial IMU, the GNSS module and the dual antenna
            // calibration's record are the ones above; the others are not in the sources and take
            // free numbers from 110 (README), the Kalman filters consecutive as the module expects.
            Null = None,
            Unknown = None,
            SerialIMU = SerialImu,
            GpsModule = Gnss,
            DualAntennaSlipAngleMisalignment = VboxTrueHeading,
            Kalmanfilter1 = 110,
            Kalmanfilter2 = 111,
            Kalmanfilter3 = 112,
            GpsOutputData = 113,
            VBOX_DAT_191 = 114,
            Evo_Imu2 = 115,
            Evo_Adas_Target = 116,
            AdasTargetDb = 117,
            VehicleDB = 118,
            VCI1 = 119,
            VCI2 = 120,
            DSP03 = 121,
            FrontPanel = 122,
            CanBusSettings = 123,
            CanHubExpanderv2OrVci2Expander = 124,
            CanHubExpanderv2OrVci2GPanel = 125,
            ExternalBatteryWithoutCAN = 126,
            VBoxInputsOutputs = 127,
            VBoxSpeed = 128,
            VBoxSpeedS1 = 129,
            VboxifdWithVboxCan = 130,
            Vboxifsx04 = 131,
            APEXMobileModule1 = 132,
            APEXMobileModule2 = 133,
            APEXMobileModule3 = 134,
            APEXMobileModule4 = 135,
            LocalPosition = 136,
            Plot = 137,
            vmRoadHeaderIDGPS = 138,
            vmRoadHeaderIDCAN = 139,
            vmRoadHeaderIDCoV = 140,
            NotRequired = 141,
            // the VBOX 3i v3 module's (050) name of the ADAS subject's record
            Adas0 = AdasSubject,
            // the VBOX 3i v2 setup UI's (052) names: the records above where they are the same, free numbers
            // from 175 otherwise (README)
            Dsp03 = DSP03,
            CanHub = VBoxCanHub,
            AdasTarget_1 = AdasTarget1,
            AdasTarget_2 = AdasTarget2,
            AdasTarget_3 = AdasTarget3,
            AdasStaticTarget_1 = AdasStaticTarget1,
            AdasStaticTarget_2 = AdasStaticTarget2,
            AdasStaticTarget_3 = AdasStaticTarget3,
            AdasLineSubjectTargetA = AdasLineSubjectP1,
            AdasLineSubjectTargetB = AdasLineSubjectP2,
            AdasLineSubjectTargetC = AdasLineSubjectP3,
            AdasLineTargetA_1 = AdasLineTarget1P1,
            AdasLineTargetB_1 = AdasLineTarget2P1,
            AdasLineTargetC_1 = AdasLineTarget3P1,
            AdasSignPostTarget = AdasSignPosts,
            DVD = 175,
            Eeprom = 176,
            LogConfig = 177,
            RS232 = 178,
            PowerLoggers = 179,
            OBD2 = 180,
            LogStatus = 181,
            Inet = 182,
            DVLink = 183,
            DAQ2 = 184,
            DAQ3 = 185,
            Console = 186,
            CanMatrix = 187,
            CO16DriverControl = 188,
            AutopilotOrPdm = 189,
            LIN_MODULE = 190,
            VIDEO_MODULE = 191,
            // the VBOX 4 setup UI's (098) names: the records above where they are the same (the target,
            // static target and line records consecutive as the UI counts them), free numbers from 192
            // and from 213 otherwise (README)
            ADASTarget1Data = AdasTarget1,
            ADASTarget2Data = AdasTarget2,
            ADASTarget3Data = AdasTarget3,
            AdasTargetVehicleValues1 = AdasTarget1,
            AdasTargetVehicleValues2 = AdasTarget2,
            AdasTargetVehicleValues3 = AdasTarget3,
            ADASStaticTarget1Data = AdasStaticTarget1,
            ADASStaticTarget2Data = AdasStaticTarget2,
            ADASStaticTarget3Data = AdasStaticTarget3,
            AdasStaticTargetVehicleValues1 = AdasStaticTarget1,
            AdasStaticTargetVehicleValues2 = AdasStaticTarget2,
            AdasStaticTargetVehicleValues3 = AdasStaticTarget3,
            ADASLine12SubjectData = AdasLineSubjectP1,
            ADASLine34SubjectData = AdasLineSubjectP2,
            ADASLine56SubjectData = AdasLineSubjectP3,
            AdasLineSubjectVehicleValuesA = AdasLineSubjectP1,
            AdasLineSubjectVehicleValuesB = AdasLineSubjectP2,
            AdasLineSubjectVehicleValuesC = AdasLineSubjectP3,
            ADASLine12TargetData = AdasLineTarget1P1,
            ADASLine34TargetData = AdasLineTarget2P1,
            ADASLine56TargetData = AdasLineTarget3P1,
            AdasLineTargetVehicleValues1A = AdasLineTarget1P1,
            AdasLineTargetVehicleValues1B = AdasLineTarget2P1,
            AdasLineTargetVehicleValues1C = AdasLineTarget3P1,
            ADASSignPostData = AdasSignPosts,
            AdasSignPostValues = AdasSignPosts,
            ImuAttitudeValues = Attitude,
            Undefined = None,
            VBoxType = Vbox,
            AdasConfig = 192,
            AdasConfigLdw = 193,
            AdasConfigPowerBpm = 194,
            AdsVibration = 195,
            AdsDistDepth = 196,
            AdsPowerBPM = 197,
            CAN3_FD = 198,
            CAN3_FD_ECM = 199,
            GlobalRecord = 213,
            Imu04 = 214,
            ImuDualAntennaStatus = 215,
            ProVideoNone = 216,
            RIGMini_Engine = 217,
            RIGMini_MkII = 218,
            // the VCI modules, from the first to the last
            XRange_VCI_1_VCIBaseUnit_Truedata = 219,
            XRange_VCI_2_xTenOps_RCDAS = 220,
        }
    }
}
