#pragma warning disable 1591

namespace Melmevo.VBOXTestSuite.BrakeTest.Properties {
    
    
    /// <summary>
    ///   A strongly-typed resource class, for looking up localized strings, etc.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "17.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal partial class Resources {
        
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
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("Melmevo.VBOXTestSuite.BrakeTest.Properties.Resources", typeof(Resources).Assembly);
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
        
        internal static string ABSESC {
            get {
                return ResourceManager.GetString("ABSESC", resourceCulture);
            }
        }
        
        internal static string AmbientTemperature {
            get {
                return ResourceManager.GetString("AmbientTemperature", resourceCulture);
            }
        }
        
        internal static string amsDistance {
            get {
                return ResourceManager.GetString("amsDistance", resourceCulture);
            }
        }
        
        internal static string At {
            get {
                return ResourceManager.GetString("At", resourceCulture);
            }
        }
        
        internal static string Auto {
            get {
                return ResourceManager.GetString("Auto", resourceCulture);
            }
        }
        
        internal static string AutoCorrectDistanceDescription {
            get {
                return ResourceManager.GetString("AutoCorrectDistanceDescription", resourceCulture);
            }
        }
        
        internal static string AverageDecel {
            get {
                return ResourceManager.GetString("AverageDecel", resourceCulture);
            }
        }
        
        internal static string AverageDistance {
            get {
                return ResourceManager.GetString("AverageDistance", resourceCulture);
            }
        }
        
        internal static string avgDecelBetweenPoint5To1Sec {
            get {
                return ResourceManager.GetString("avgDecelBetweenPoint5To1Sec", resourceCulture);
            }
        }
        
        internal static string AvgFootControlForce {
            get {
                return ResourceManager.GetString("AvgFootControlForce", resourceCulture);
            }
        }
        
        internal static string AvgHandControlForce {
            get {
                return ResourceManager.GetString("AvgHandControlForce", resourceCulture);
            }
        }
        
        internal static string BatchNo {
            get {
                return ResourceManager.GetString("BatchNo", resourceCulture);
            }
        }
        
        internal static string BetweenRunsValidationHeader {
            get {
                return ResourceManager.GetString("BetweenRunsValidationHeader", resourceCulture);
            }
        }
        
        internal static string BetweenRunsValidationHeader_Max {
            get {
                return ResourceManager.GetString("BetweenRunsValidationHeader_Max", resourceCulture);
            }
        }
        
        internal static string Brake {
            get {
                return ResourceManager.GetString("Brake", resourceCulture);
            }
        }
        
        internal static string BrakeDistance {
            get {
                return ResourceManager.GetString("BrakeDistance", resourceCulture);
            }
        }
        
        internal static string BrakeForce {
            get {
                return ResourceManager.GetString("BrakeForce", resourceCulture);
            }
        }
        
        internal static string BrakeForceAnalysis {
            get {
                return ResourceManager.GetString("BrakeForceAnalysis", resourceCulture);
            }
        }
        
        internal static string BrakeForceAtPoint2sCaption {
            get {
                return ResourceManager.GetString("BrakeForceAtPoint2sCaption", resourceCulture);
            }
        }
        
        internal static string BrakeForceChannel {
            get {
                return ResourceManager.GetString("BrakeForceChannel", resourceCulture);
            }
        }
        
        internal static string BrakeForceChannelMandatory {
            get {
                return ResourceManager.GetString("BrakeForceChannelMandatory", resourceCulture);
            }
        }
        
        internal static string BrakeForceChannels {
            get {
                return ResourceManager.GetString("BrakeForceChannels", resourceCulture);
            }
        }
        
        internal static string BrakeForceNotCalibrated {
            get {
                return ResourceManager.GetString("BrakeForceNotCalibrated", resourceCulture);
            }
        }
        
        internal static string BrakeRate {
            get {
                return ResourceManager.GetString("BrakeRate", resourceCulture);
            }
        }
        
        internal static string Brakes {
            get {
                return ResourceManager.GetString("Brakes", resourceCulture);
            }
        }
        
        internal static string BrakeTemp {
            get {
                return ResourceManager.GetString("BrakeTemp", resourceCulture);
            }
        }
        
        internal static string BrakingAccuracy {
            get {
                return ResourceManager.GetString("BrakingAccuracy", resourceCulture);
            }
        }
        
        internal static string BrakingAccuracyAnalysis {
            get {
                return ResourceManager.GetString("BrakingAccuracyAnalysis", resourceCulture);
            }
        }
        
        internal static string CalculateWheelSlip {
            get {
                return ResourceManager.GetString("CalculateWheelSlip", resourceCulture);
            }
        }
        
        internal static string CentreLineDeviation {
            get {
                return ResourceManager.GetString("CentreLineDeviation", resourceCulture);
            }
        }
        
        internal static string Comments {
            get {
                return ResourceManager.GetString("Comments", resourceCulture);
            }
        }
        
        internal static string Conditions {
            get {
                return ResourceManager.GetString("Conditions", resourceCulture);
            }
        }
        
        internal static string CorrectedDistance {
            get {
                return ResourceManager.GetString("CorrectedDistance", resourceCulture);
            }
        }
        
        internal static string DecelvsRun {
            get {
                return ResourceManager.GetString("DecelvsRun", resourceCulture);
            }
        }
        
        internal static string Dimensions {
            get {
                return ResourceManager.GetString("Dimensions", resourceCulture);
            }
        }
        
        internal static string DiscDrum {
            get {
                return ResourceManager.GetString("DiscDrum", resourceCulture);
            }
        }
        
        internal static string Dist {
            get {
                return ResourceManager.GetString("Dist", resourceCulture);
            }
        }
        
        internal static string DistanceVsRun {
            get {
                return ResourceManager.GetString("DistanceVsRun", resourceCulture);
            }
        }
        
        internal static string DistSinceLastRun {
            get {
                return ResourceManager.GetString("DistSinceLastRun", resourceCulture);
            }
        }
        
        internal static string DrivenWheelRequired {
            get {
                return ResourceManager.GetString("DrivenWheelRequired", resourceCulture);
            }
        }
        
        internal static string DriverName {
            get {
                return ResourceManager.GetString("DriverName", resourceCulture);
            }
        }
        
        internal static string DuplicateTempChannel {
            get {
                return ResourceManager.GetString("DuplicateTempChannel", resourceCulture);
            }
        }
        
        internal static string DuplicateWheelSpeedChannel {
            get {
                return ResourceManager.GetString("DuplicateWheelSpeedChannel", resourceCulture);
            }
        }
        
        internal static string EmptyWheelSpeedChannel {
            get {
                return ResourceManager.GetString("EmptyWheelSpeedChannel", resourceCulture);
            }
        }
        
        internal static string EndCondition {
            get {
                return ResourceManager.GetString("EndCondition", resourceCulture);
            }
        }
        
        internal static string EndSpeed {
            get {
                return ResourceManager.GetString("EndSpeed", resourceCulture);
            }
        }
        
        internal static string EndTemperature {
            get {
                return ResourceManager.GetString("EndTemperature", resourceCulture);
            }
        }
        
        internal static string EngineSize {
            get {
                return ResourceManager.GetString("EngineSize", resourceCulture);
            }
        }
        
        internal static string Fail {
            get {
                return ResourceManager.GetString("Fail", resourceCulture);
            }
        }
        
        internal static string FileNotCalibrated {
            get {
                return ResourceManager.GetString("FileNotCalibrated", resourceCulture);
            }
        }
        
        internal static string FootBrakeForceAvg {
            get {
                return ResourceManager.GetString("FootBrakeForceAvg", resourceCulture);
            }
        }
        
        internal static string FootBrakeForceMax {
            get {
                return ResourceManager.GetString("FootBrakeForceMax", resourceCulture);
            }
        }
        
        internal static string FootControlForce {
            get {
                return ResourceManager.GetString("FootControlForce", resourceCulture);
            }
        }
        
        internal static string Front {
            get {
                return ResourceManager.GetString("Front", resourceCulture);
            }
        }
        
        internal static string FrontAxle {
            get {
                return ResourceManager.GetString("FrontAxle", resourceCulture);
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
        
        internal static string HandBrakeForceAvg {
            get {
                return ResourceManager.GetString("HandBrakeForceAvg", resourceCulture);
            }
        }
        
        internal static string HandBrakeForceMax {
            get {
                return ResourceManager.GetString("HandBrakeForceMax", resourceCulture);
            }
        }
        
        internal static string HandControlForce {
            get {
                return ResourceManager.GetString("HandControlForce", resourceCulture);
            }
        }
        
        internal static string HardwareSoftware {
            get {
                return ResourceManager.GetString("HardwareSoftware", resourceCulture);
            }
        }
        
        internal static string High {
            get {
                return ResourceManager.GetString("High", resourceCulture);
            }
        }
        
        internal static string Humidity {
            get {
                return ResourceManager.GetString("Humidity", resourceCulture);
            }
        }
        
        internal static string J2909BrakeTestDescription {
            get {
                return ResourceManager.GetString("J2909BrakeTestDescription", resourceCulture);
            }
        }
        
        internal static string J2909BrakeTestHeaderText {
            get {
                return ResourceManager.GetString("J2909BrakeTestHeaderText", resourceCulture);
            }
        }
        
        internal static string J2909BrakeTestTitle {
            get {
                return ResourceManager.GetString("J2909BrakeTestTitle", resourceCulture);
            }
        }
        
        internal static string LBatchNo {
            get {
                return ResourceManager.GetString("LBatchNo", resourceCulture);
            }
        }
        
        internal static string Low {
            get {
                return ResourceManager.GetString("Low", resourceCulture);
            }
        }
        
        internal static string LSerialNo {
            get {
                return ResourceManager.GetString("LSerialNo", resourceCulture);
            }
        }
        
        internal static string Make {
            get {
                return ResourceManager.GetString("Make", resourceCulture);
            }
        }
        
        internal static string Manufacturer {
            get {
                return ResourceManager.GetString("Manufacturer", resourceCulture);
            }
        }
        
        internal static string Material {
            get {
                return ResourceManager.GetString("Material", resourceCulture);
            }
        }
        
        internal static string MaxDecel {
            get {
                return ResourceManager.GetString("MaxDecel", resourceCulture);
            }
        }
        
        internal static string Mean {
            get {
                return ResourceManager.GetString("Mean", resourceCulture);
            }
        }
        
        internal static string Mfdd {
            get {
                return ResourceManager.GetString("Mfdd", resourceCulture);
            }
        }
        
        internal static string MfddEnd {
            get {
                return ResourceManager.GetString("MfddEnd", resourceCulture);
            }
        }
        
        internal static string MFDDInvalid {
            get {
                return ResourceManager.GetString("MFDDInvalid", resourceCulture);
            }
        }
        
        internal static string MfddPercentType {
            get {
                return ResourceManager.GetString("MfddPercentType", resourceCulture);
            }
        }
        
        internal static string MfddSpeedType {
            get {
                return ResourceManager.GetString("MfddSpeedType", resourceCulture);
            }
        }
        
        internal static string MfddStart {
            get {
                return ResourceManager.GetString("MfddStart", resourceCulture);
            }
        }
        
        internal static string MfddValidationError {
            get {
                return ResourceManager.GetString("MfddValidationError", resourceCulture);
            }
        }
        
        internal static string MfddValidationWarning {
            get {
                return ResourceManager.GetString("MfddValidationWarning", resourceCulture);
            }
        }
        
        internal static string MFDDWarningMessage {
            get {
                return ResourceManager.GetString("MFDDWarningMessage", resourceCulture);
            }
        }
        
        internal static string MinimumTriggerSpeed {
            get {
                return ResourceManager.GetString("MinimumTriggerSpeed", resourceCulture);
            }
        }
        
        internal static string Model {
            get {
                return ResourceManager.GetString("Model", resourceCulture);
            }
        }
        
        internal static string NotOK {
            get {
                return ResourceManager.GetString("NotOK", resourceCulture);
            }
        }
        
        internal static string OfTriggerSpeed {
            get {
                return ResourceManager.GetString("OfTriggerSpeed", resourceCulture);
            }
        }
        
        internal static string OK {
            get {
                return ResourceManager.GetString("OK", resourceCulture);
            }
        }
        
        internal static string Pads {
            get {
                return ResourceManager.GetString("Pads", resourceCulture);
            }
        }
        
        internal static string Pass {
            get {
                return ResourceManager.GetString("Pass", resourceCulture);
            }
        }
        
        internal static string Percentage {
            get {
                return ResourceManager.GetString("Percentage", resourceCulture);
            }
        }
        
        internal static string PFCActCaption {
            get {
                return ResourceManager.GetString("PFCActCaption", resourceCulture);
            }
        }
        
        internal static string PFCSpecCaption {
            get {
                return ResourceManager.GetString("PFCSpecCaption", resourceCulture);
            }
        }
        
        internal static string Power {
            get {
                return ResourceManager.GetString("Power", resourceCulture);
            }
        }
        
        internal static string Pressure {
            get {
                return ResourceManager.GetString("Pressure", resourceCulture);
            }
        }
        
        internal static string PressureLaden {
            get {
                return ResourceManager.GetString("PressureLaden", resourceCulture);
            }
        }
        
        internal static string PressureUnladen {
            get {
                return ResourceManager.GetString("PressureUnladen", resourceCulture);
            }
        }
        
        internal static string R78BrakeTestDescription {
            get {
                return ResourceManager.GetString("R78BrakeTestDescription", resourceCulture);
            }
        }
        
        internal static string R78BrakeTestTitle {
            get {
                return ResourceManager.GetString("R78BrakeTestTitle", resourceCulture);
            }
        }
        
        internal static string RBatchNo {
            get {
                return ResourceManager.GetString("RBatchNo", resourceCulture);
            }
        }
        
        internal static string Reaches60N {
            get {
                return ResourceManager.GetString("Reaches60N", resourceCulture);
            }
        }
        
        internal static string Rear {
            get {
                return ResourceManager.GetString("Rear", resourceCulture);
            }
        }
        
        internal static string RearAxle {
            get {
                return ResourceManager.GetString("RearAxle", resourceCulture);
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
        
        internal static string Report_ChartTitle_SpeedCorStoppingDist {
            get {
                return ResourceManager.GetString("Report_ChartTitle_SpeedCorStoppingDist", resourceCulture);
            }
        }
        
        internal static string Report_ChartTitle_Surface_SpeedCorStoppingDist {
            get {
                return ResourceManager.GetString("Report_ChartTitle_Surface_SpeedCorStoppingDist", resourceCulture);
            }
        }
        
        internal static string ReportValidationTempRequired {
            get {
                return ResourceManager.GetString("ReportValidationTempRequired", resourceCulture);
            }
        }
        
        internal static string ReportValidationTempRequiredPart1 {
            get {
                return ResourceManager.GetString("ReportValidationTempRequiredPart1", resourceCulture);
            }
        }
        
        internal static string ReportValidationTempRequiredPart2 {
            get {
                return ResourceManager.GetString("ReportValidationTempRequiredPart2", resourceCulture);
            }
        }
        
        internal static string ResetConditionsDisabledLabel {
            get {
                return ResourceManager.GetString("ResetConditionsDisabledLabel", resourceCulture);
            }
        }
        
        internal static string ResidualSquare {
            get {
                return ResourceManager.GetString("ResidualSquare", resourceCulture);
            }
        }
        
        internal static string RoadType {
            get {
                return ResourceManager.GetString("RoadType", resourceCulture);
            }
        }
        
        internal static string RSerialNo {
            get {
                return ResourceManager.GetString("RSerialNo", resourceCulture);
            }
        }
        
        internal static string SerialNo {
            get {
                return ResourceManager.GetString("SerialNo", resourceCulture);
            }
        }
        
        internal static string ShoesPads {
            get {
                return ResourceManager.GetString("ShoesPads", resourceCulture);
            }
        }
        
        internal static string SlipMaxColumnName {
            get {
                return ResourceManager.GetString("SlipMaxColumnName", resourceCulture);
            }
        }
        
        internal static string SmoothLngAcc {
            get {
                return ResourceManager.GetString("SmoothLngAcc", resourceCulture);
            }
        }
        
        internal static string SpdCorDist {
            get {
                return ResourceManager.GetString("SpdCorDist", resourceCulture);
            }
        }
        
        internal static string SpeedRangeBrakeTestDescription {
            get {
                return ResourceManager.GetString("SpeedRangeBrakeTestDescription", resourceCulture);
            }
        }
        
        internal static string SpeedRangeBrakeTestHeaderText {
            get {
                return ResourceManager.GetString("SpeedRangeBrakeTestHeaderText", resourceCulture);
            }
        }
        
        internal static string SpeedRangeBrakeTestTitle {
            get {
                return ResourceManager.GetString("SpeedRangeBrakeTestTitle", resourceCulture);
            }
        }
        
        internal static string StartCondition {
            get {
                return ResourceManager.GetString("StartCondition", resourceCulture);
            }
        }
        
        internal static string StartSpeed {
            get {
                return ResourceManager.GetString("StartSpeed", resourceCulture);
            }
        }
        
        internal static string StartTemperature {
            get {
                return ResourceManager.GetString("StartTemperature", resourceCulture);
            }
        }
        
        internal static string StoppingDistAt13 {
            get {
                return ResourceManager.GetString("StoppingDistAt13", resourceCulture);
            }
        }
        
        internal static string SumOfResSq {
            get {
                return ResourceManager.GetString("SumOfResSq", resourceCulture);
            }
        }
        
        internal static string SurSpdCorDist {
            get {
                return ResourceManager.GetString("SurSpdCorDist", resourceCulture);
            }
        }
        
        internal static string TanHCorDist {
            get {
                return ResourceManager.GetString("TanHCorDist", resourceCulture);
            }
        }
        
        internal static string TargetSpeed {
            get {
                return ResourceManager.GetString("TargetSpeed", resourceCulture);
            }
        }
        
        internal static string Temperature {
            get {
                return ResourceManager.GetString("Temperature", resourceCulture);
            }
        }
        
        internal static string TemperatureCheckGaugeCaption {
            get {
                return ResourceManager.GetString("TemperatureCheckGaugeCaption", resourceCulture);
            }
        }
        
        internal static string TemperatureValidation {
            get {
                return ResourceManager.GetString("TemperatureValidation", resourceCulture);
            }
        }
        
        internal static string TempHigh {
            get {
                return ResourceManager.GetString("TempHigh", resourceCulture);
            }
        }
        
        internal static string TempLow {
            get {
                return ResourceManager.GetString("TempLow", resourceCulture);
            }
        }
        
        internal static string TempNotOK {
            get {
                return ResourceManager.GetString("TempNotOK", resourceCulture);
            }
        }
        
        internal static string TempOK {
            get {
                return ResourceManager.GetString("TempOK", resourceCulture);
            }
        }
        
        internal static string Test {
            get {
                return ResourceManager.GetString("Test", resourceCulture);
            }
        }
        
        internal static string TestCondition {
            get {
                return ResourceManager.GetString("TestCondition", resourceCulture);
            }
        }
        
        internal static string TestDate {
            get {
                return ResourceManager.GetString("TestDate", resourceCulture);
            }
        }
        
        internal static string TestFacility {
            get {
                return ResourceManager.GetString("TestFacility", resourceCulture);
            }
        }
        
        internal static string TestNo {
            get {
                return ResourceManager.GetString("TestNo", resourceCulture);
            }
        }
        
        internal static string TestRequestor {
            get {
                return ResourceManager.GetString("TestRequestor", resourceCulture);
            }
        }
        
        internal static string TestTrack {
            get {
                return ResourceManager.GetString("TestTrack", resourceCulture);
            }
        }
        
        internal static string Time {
            get {
                return ResourceManager.GetString("Time", resourceCulture);
            }
        }
        
        internal static string TimeSinceLastRun {
            get {
                return ResourceManager.GetString("TimeSinceLastRun", resourceCulture);
            }
        }
        
        internal static string TrackTemperature {
            get {
                return ResourceManager.GetString("TrackTemperature", resourceCulture);
            }
        }
        
        internal static string Transmission {
            get {
                return ResourceManager.GetString("Transmission", resourceCulture);
            }
        }
        
        internal static string TriggerBrakeTestDescription {
            get {
                return ResourceManager.GetString("TriggerBrakeTestDescription", resourceCulture);
            }
        }
        
        internal static string TriggerBrakeTestHeaderText1 {
            get {
                return ResourceManager.GetString("TriggerBrakeTestHeaderText1", resourceCulture);
            }
        }
        
        internal static string TriggerBrakeTestHeaderText2 {
            get {
                return ResourceManager.GetString("TriggerBrakeTestHeaderText2", resourceCulture);
            }
        }
        
        internal static string TriggerChannel {
            get {
                return ResourceManager.GetString("TriggerChannel", resourceCulture);
            }
        }
        
        internal static string TriggerGaugeCaption {
            get {
                return ResourceManager.GetString("TriggerGaugeCaption", resourceCulture);
            }
        }
        
        internal static string TriggerGaugeOffText {
            get {
                return ResourceManager.GetString("TriggerGaugeOffText", resourceCulture);
            }
        }
        
        internal static string TriggerGaugeOnText {
            get {
                return ResourceManager.GetString("TriggerGaugeOnText", resourceCulture);
            }
        }
        
        internal static string TrriggerBrakeTestTitle {
            get {
                return ResourceManager.GetString("TrriggerBrakeTestTitle", resourceCulture);
            }
        }
        
        internal static string Tyres {
            get {
                return ResourceManager.GetString("Tyres", resourceCulture);
            }
        }
        
        internal static string UncorrectedDistance {
            get {
                return ResourceManager.GetString("UncorrectedDistance", resourceCulture);
            }
        }
        
        internal static string Vehicle {
            get {
                return ResourceManager.GetString("Vehicle", resourceCulture);
            }
        }
        
        internal static string VehicleModel {
            get {
                return ResourceManager.GetString("VehicleModel", resourceCulture);
            }
        }
        
        internal static string VehicleNumber {
            get {
                return ResourceManager.GetString("VehicleNumber", resourceCulture);
            }
        }
        
        internal static string VehicleWeight {
            get {
                return ResourceManager.GetString("VehicleWeight", resourceCulture);
            }
        }
        
        internal static string Weather {
            get {
                return ResourceManager.GetString("Weather", resourceCulture);
            }
        }
        
        internal static string Weight {
            get {
                return ResourceManager.GetString("Weight", resourceCulture);
            }
        }
        
        internal static string WeightLaden {
            get {
                return ResourceManager.GetString("WeightLaden", resourceCulture);
            }
        }
        
        internal static string WeightUnladen {
            get {
                return ResourceManager.GetString("WeightUnladen", resourceCulture);
            }
        }
        
        internal static string Wheel {
            get {
                return ResourceManager.GetString("Wheel", resourceCulture);
            }
        }
        
        internal static string WheelSpeed {
            get {
                return ResourceManager.GetString("WheelSpeed", resourceCulture);
            }
        }
        
        internal static string WheelSpeeds {
            get {
                return ResourceManager.GetString("WheelSpeeds", resourceCulture);
            }
        }
        
        internal static string WheelTyres {
            get {
                return ResourceManager.GetString("WheelTyres", resourceCulture);
            }
        }
        
        internal static string WindSpeed {
            get {
                return ResourceManager.GetString("WindSpeed", resourceCulture);
            }
        }
        
        internal static string ZeroBrakeForceChannel {
            get {
                return ResourceManager.GetString("ZeroBrakeForceChannel", resourceCulture);
            }
        }
    }
}

#pragma warning restore 1591
