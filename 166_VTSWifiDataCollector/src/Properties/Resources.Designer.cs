namespace VTSWifiDataCollector.Properties {
    /// <summary>
    ///   A strongly-typed resource class, for looking up localized strings, etc.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "17.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class Resources {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal Resources() {
        }
        
        /// <summary>
        ///   Returns the cached ResourceManager instance used by this class.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("VTSWifiDataCollector.Properties.Resources", typeof(Resources).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        /// <summary>
        ///   Overrides the current thread's CurrentUICulture property for all
        ///   resource lookups using this strongly typed resource class.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }
        
        internal static string AllFieldsAreMandatoryWarning {
            get {
                return ResourceManager.GetString("AllFieldsAreMandatoryWarning", resourceCulture);
            }
        }
        
        internal static string ApplicationTitle {
            get {
                return ResourceManager.GetString("ApplicationTitle", resourceCulture);
            }
        }
        
        internal static string AverageAngle {
            get {
                return ResourceManager.GetString("AverageAngle", resourceCulture);
            }
        }
        
        internal static string BRAKETEST {
            get {
                return ResourceManager.GetString("BRAKETEST", resourceCulture);
            }
        }
        
        internal static string BrakeTestSettings {
            get {
                return ResourceManager.GetString("BrakeTestSettings", resourceCulture);
            }
        }
        
        internal static string Cancel {
            get {
                return ResourceManager.GetString("Cancel", resourceCulture);
            }
        }
        
        internal static string CCRNo {
            get {
                return ResourceManager.GetString("CCRNo", resourceCulture);
            }
        }
        
        internal static string CENTRELINE {
            get {
                return ResourceManager.GetString("CENTRELINE", resourceCulture);
            }
        }
        
        internal static string CENTRELINE2 {
            get {
                return ResourceManager.GetString("CENTRELINE2", resourceCulture);
            }
        }
        
        internal static string CentreLineSettings {
            get {
                return ResourceManager.GetString("CentreLineSettings", resourceCulture);
            }
        }
        
        internal static string ChassyNo {
            get {
                return ResourceManager.GetString("ChassyNo", resourceCulture);
            }
        }
        
        internal static string CLEARVISION {
            get {
                return ResourceManager.GetString("CLEARVISION", resourceCulture);
            }
        }
        
        internal static string ClearVisionSettings {
            get {
                return ResourceManager.GetString("ClearVisionSettings", resourceCulture);
            }
        }
        
        internal static string CloseApplication {
            get {
                return ResourceManager.GetString("CloseApplication", resourceCulture);
            }
        }
        
        internal static string Connect {
            get {
                return ResourceManager.GetString("Connect", resourceCulture);
            }
        }
        
        internal static string Disconnect {
            get {
                return ResourceManager.GetString("Disconnect", resourceCulture);
            }
        }
        
        internal static string DistanceCheck {
            get {
                return ResourceManager.GetString("DistanceCheck", resourceCulture);
            }
        }
        
        internal static string DriftLimitLeft {
            get {
                return ResourceManager.GetString("DriftLimitLeft", resourceCulture);
            }
        }
        
        internal static string DriftLimitRight {
            get {
                return ResourceManager.GetString("DriftLimitRight", resourceCulture);
            }
        }
        
        internal static string DriftValue {
            get {
                return ResourceManager.GetString("DriftValue", resourceCulture);
            }
        }
        
        internal static string Error {
            get {
                return ResourceManager.GetString("Error", resourceCulture);
            }
        }
        
        internal static string ExportCountry {
            get {
                return ResourceManager.GetString("ExportCountry", resourceCulture);
            }
        }
        
        internal static string FactoryCode {
            get {
                return ResourceManager.GetString("FactoryCode", resourceCulture);
            }
        }
        
        internal static string FilenameFormatString {
            get {
                return ResourceManager.GetString("FilenameFormatString", resourceCulture);
            }
        }
        
        internal static string FilenameKey {
            get {
                return ResourceManager.GetString("FilenameKey", resourceCulture);
            }
        }
        
        internal static string FrontLeft {
            get {
                return ResourceManager.GetString("FrontLeft", resourceCulture);
            }
        }
        
        internal static string FrontRight {
            get {
                return ResourceManager.GetString("FrontRight", resourceCulture);
            }
        }
        
        internal static string GPSDATE {
            get {
                return ResourceManager.GetString("GPSDATE", resourceCulture);
            }
        }
        
        internal static string GPSTIME {
            get {
                return ResourceManager.GetString("GPSTIME", resourceCulture);
            }
        }
        
        internal static string HandleLR {
            get {
                return ResourceManager.GetString("HandleLR", resourceCulture);
            }
        }
        
        internal static string IpAddress {
            get {
                return ResourceManager.GetString("IpAddress", resourceCulture);
            }
        }
        
        internal static string Language {
            get {
                return ResourceManager.GetString("Language", resourceCulture);
            }
        }
        
        internal static string LateralSpeedLimitLeft {
            get {
                return ResourceManager.GetString("LateralSpeedLimitLeft", resourceCulture);
            }
        }
        
        internal static string LateralSpeedLimitRight {
            get {
                return ResourceManager.GetString("LateralSpeedLimitRight", resourceCulture);
            }
        }
        
        internal static string LineCode {
            get {
                return ResourceManager.GetString("LineCode", resourceCulture);
            }
        }
        
        internal static string LineNo {
            get {
                return ResourceManager.GetString("LineNo", resourceCulture);
            }
        }
        
        internal static string LotNo {
            get {
                return ResourceManager.GetString("LotNo", resourceCulture);
            }
        }
        
        internal static string MaxSv {
            get {
                return ResourceManager.GetString("MaxSv", resourceCulture);
            }
        }
        
        internal static string MeasuredDistance {
            get {
                return ResourceManager.GetString("MeasuredDistance", resourceCulture);
            }
        }
        
        internal static string MeasuredSpeed {
            get {
                return ResourceManager.GetString("MeasuredSpeed", resourceCulture);
            }
        }
        
        internal static string MessageDoesNotContainGpsTimeAndDate {
            get {
                return ResourceManager.GetString("MessageDoesNotContainGpsTimeAndDate", resourceCulture);
            }
        }
        
        internal static string MinSv {
            get {
                return ResourceManager.GetString("MinSv", resourceCulture);
            }
        }
        
        internal static string DrabetixTestNumber {
            get {
                return ResourceManager.GetString("DrabetixTestNumber", resourceCulture);
            }
        }
        
        internal static string OK {
            get {
                return ResourceManager.GetString("OK", resourceCulture);
            }
        }
        
        internal static string OpenOutputFolder {
            get {
                return ResourceManager.GetString("OpenOutputFolder", resourceCulture);
            }
        }
        
        internal static string OPERATOR {
            get {
                return ResourceManager.GetString("OPERATOR", resourceCulture);
            }
        }
        
        internal static string OuputFolderNotConfiguredWarning {
            get {
                return ResourceManager.GetString("OuputFolderNotConfiguredWarning", resourceCulture);
            }
        }
        
        internal static string OuputFolderNotExistsConfiguredWarning {
            get {
                return ResourceManager.GetString("OuputFolderNotExistsConfiguredWarning", resourceCulture);
            }
        }
        
        internal static string OutputFolder {
            get {
                return ResourceManager.GetString("OutputFolder", resourceCulture);
            }
        }
        
        internal static string OutputFolderWriteAccessDenied {
            get {
                return ResourceManager.GetString("OutputFolderWriteAccessDenied", resourceCulture);
            }
        }
        
        internal static string PBD {
            get {
                return ResourceManager.GetString("PBD", resourceCulture);
            }
        }
        
        internal static string Port {
            get {
                return ResourceManager.GetString("Port", resourceCulture);
            }
        }
        
        internal static string POWERBACKDOOR {
            get {
                return ResourceManager.GetString("POWERBACKDOOR", resourceCulture);
            }
        }
        
        internal static string PowerBackDoorSettings {
            get {
                return ResourceManager.GetString("PowerBackDoorSettings", resourceCulture);
            }
        }
        
        internal static string Process {
            get {
                return ResourceManager.GetString("Process", resourceCulture);
            }
        }
        
        internal static string RearLeft {
            get {
                return ResourceManager.GetString("RearLeft", resourceCulture);
            }
        }
        
        internal static string RearRight {
            get {
                return ResourceManager.GetString("RearRight", resourceCulture);
            }
        }
        
        internal static string ResultString {
            get {
                return ResourceManager.GetString("ResultString", resourceCulture);
            }
        }
        
        internal static string RunTimeErrorWhileFileWriting {
            get {
                return ResourceManager.GetString("RunTimeErrorWhileFileWriting", resourceCulture);
            }
        }
        
        internal static string Save {
            get {
                return ResourceManager.GetString("Save", resourceCulture);
            }
        }
        
        internal static string Saving {
            get {
                return ResourceManager.GetString("Saving", resourceCulture);
            }
        }
        
        internal static string SelectLanguage {
            get {
                return ResourceManager.GetString("SelectLanguage", resourceCulture);
            }
        }
        
        internal static string SelectOutputFolder {
            get {
                return ResourceManager.GetString("SelectOutputFolder", resourceCulture);
            }
        }
        
        internal static string ServerIsConnected {
            get {
                return ResourceManager.GetString("ServerIsConnected", resourceCulture);
            }
        }
        
        internal static string ServerSettingsError {
            get {
                return ResourceManager.GetString("ServerSettingsError", resourceCulture);
            }
        }
        
        internal static string Settings {
            get {
                return ResourceManager.GetString("Settings", resourceCulture);
            }
        }
        
        internal static string ShowExceptionLog {
            get {
                return ResourceManager.GetString("ShowExceptionLog", resourceCulture);
            }
        }
        
        internal static string SpeedAtBrakeCapture {
            get {
                return ResourceManager.GetString("SpeedAtBrakeCapture", resourceCulture);
            }
        }
        
        internal static string SPEEDOTEST {
            get {
                return ResourceManager.GetString("SPEEDOTEST", resourceCulture);
            }
        }
        
        internal static string SpeedoTestSettings {
            get {
                return ResourceManager.GetString("SpeedoTestSettings", resourceCulture);
            }
        }
        
        internal static string SYS18Code {
            get {
                return ResourceManager.GetString("SYS18Code", resourceCulture);
            }
        }
        
        internal static string TestDivision {
            get {
                return ResourceManager.GetString("TestDivision", resourceCulture);
            }
        }
        
        internal static string TestEngineer {
            get {
                return ResourceManager.GetString("TestEngineer", resourceCulture);
            }
        }
        
        internal static string TestEquipment {
            get {
                return ResourceManager.GetString("TestEquipment", resourceCulture);
            }
        }
        
        internal static string TestEquipmentNo {
            get {
                return ResourceManager.GetString("TestEquipmentNo", resourceCulture);
            }
        }
        
        internal static string TestInfo {
            get {
                return ResourceManager.GetString("TestInfo", resourceCulture);
            }
        }
        
        internal static string TESTTIME {
            get {
                return ResourceManager.GetString("TESTTIME", resourceCulture);
            }
        }
        
        internal static string TPMS {
            get {
                return ResourceManager.GetString("TPMS", resourceCulture);
            }
        }
        
        internal static string TPMSSettings {
            get {
                return ResourceManager.GetString("TPMSSettings", resourceCulture);
            }
        }
        
        internal static string VehicleInfo {
            get {
                return ResourceManager.GetString("VehicleInfo", resourceCulture);
            }
        }
        
        internal static string VehicleModel {
            get {
                return ResourceManager.GetString("VehicleModel", resourceCulture);
            }
        }
        
        internal static string VinCode {
            get {
                return ResourceManager.GetString("VinCode", resourceCulture);
            }
        }
        
        internal static string WorkshopCode {
            get {
                return ResourceManager.GetString("WorkshopCode", resourceCulture);
            }
        }
    }
}
