/*
 * Gives the vehicle separation plugin typed, culture-aware access to its embedded string
 * resources. A single ResourceManager is created on first use and kept in a static field. Every
 * string property reads through it, passing the optional Culture override and a key equal to its
 * own name. Nothing has to be set up beforehand: with Culture left null, lookups use the calling
 * thread's current UI culture, and a culture missing a key falls back to parent cultures and then
 * to the neutral resources.
 */
namespace Melmevo.VBoxFileProcessor.VehicleSeparationPlugin.Properties {
    #pragma warning disable 1591

    /// <summary>
    /// The generated-code attribute names StronglyTypedResourceBuilder as the producer, so
    /// regenerating from the resource file replaces hand edits here. DebuggerNonUserCode makes the
    /// debugger step over these members by default.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "17.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    internal class VehicleSeparationResources {
        
        /// <summary>
        /// Holds null until the ResourceManager property is first read, then keeps the same manager
        /// for the life of the process, so resource sets are loaded and cached once.
        /// </summary>
        private static global::System.Resources.ResourceManager resourceMan;
        
        /// <summary>
        /// Left null by default, which GetString treats as the current thread's UI culture. Because
        /// the field is static, a value set here applies to every lookup in the class from any
        /// thread.
        /// </summary>
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        /// <summary>
        /// The constructor is empty because every member is static and no caller needs an instance.
        /// The suppression attribute silences the code-analysis warning that it is never called.
        /// </summary>
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal VehicleSeparationResources() {
        }
        
        /// <summary>
        ///   Returns the cached ResourceManager instance used by this class.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                // Reference comparison tests for the unset field without calling any equality
                // operator on ResourceManager.
                if (object.ReferenceEquals(resourceMan, null)) {
                    // The base name must match the manifest name of the embedded resources
                    // exactly, namespace plus class name. If it does not, string lookups throw
                    // MissingManifestResourceException instead of returning text. The assembly of
                    // this type is where the neutral resources and the satellite assemblies are
                    // looked up.
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("Melmevo.VBoxFileProcessor.VehicleSeparationPlugin.Properties.VehicleSeparationResources", typeof(VehicleSeparationResources).Assembly);
                    // No lock is taken, so concurrent first reads can each build a manager and the
                    // last assignment stays. Later reads skip creation and return the stored
                    // instance.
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
            // The assignment changes lookups for all following property reads in the process, not
            // only the current thread. Assigning null brings back the thread's UI culture.
            set {
                resourceCulture = value;
            }
        }
        
        /// <summary>
        /// Each string property like this one calls GetString with a literal key equal to the
        /// property's name. Renaming the property leaves the key unchanged, and a key absent from
        /// every culture makes the property return null rather than throw.
        /// </summary>
        internal static string AllFilesFilter {
            get {
                return ResourceManager.GetString("AllFilesFilter", resourceCulture);
            }
        }
        
        internal static string ApplicableOnlyWhenNoTrueHeadingHelpMessage {
            get {
                return ResourceManager.GetString("ApplicableOnlyWhenNoTrueHeadingHelpMessage", resourceCulture);
            }
        }
        
        internal static string Channels {
            get {
                return ResourceManager.GetString("Channels", resourceCulture);
            }
        }
        
        internal static string Clear {
            get {
                return ResourceManager.GetString("Clear", resourceCulture);
            }
        }
        
        internal static string Description {
            get {
                return ResourceManager.GetString("Description", resourceCulture);
            }
        }
        
        internal static string DistanceToBack {
            get {
                return ResourceManager.GetString("DistanceToBack", resourceCulture);
            }
        }
        
        internal static string DistanceToFront {
            get {
                return ResourceManager.GetString("DistanceToFront", resourceCulture);
            }
        }
        
        internal static string DistanceToLeft {
            get {
                return ResourceManager.GetString("DistanceToLeft", resourceCulture);
            }
        }
        
        internal static string DistanceToRight {
            get {
                return ResourceManager.GetString("DistanceToRight", resourceCulture);
            }
        }
        
        /// <summary>
        /// This key and the next one differ only in the WithOutTrueHeading versus WithTrueHeading
        /// spelling. Both must exist separately in the resource file.
        /// </summary>
        internal static string ForSubjectVehiclesWithOutTrueHeading {
            get {
                return ResourceManager.GetString("ForSubjectVehiclesWithOutTrueHeading", resourceCulture);
            }
        }
        
        internal static string ForSubjectVehiclesWithTrueHeading {
            get {
                return ResourceManager.GetString("ForSubjectVehiclesWithTrueHeading", resourceCulture);
            }
        }
        
        internal static string GenerateAdvancedTTC2 {
            get {
                return ResourceManager.GetString("GenerateAdvancedTTC2", resourceCulture);
            }
        }
        
        internal static string HeadingLock {
            get {
                return ResourceManager.GetString("HeadingLock", resourceCulture);
            }
        }
        
        internal static string LoadTargetVehicle {
            get {
                return ResourceManager.GetString("LoadTargetVehicle", resourceCulture);
            }
        }
        
        /// <summary>
        /// Lookups are case-sensitive by default, so this key and StartEndTimeMisMatch must keep
        /// their capital M to find their entries.
        /// </summary>
        internal static string LogRateMisMatch {
            get {
                return ResourceManager.GetString("LogRateMisMatch", resourceCulture);
            }
        }
        
        internal static string LongAccSmoothing {
            get {
                return ResourceManager.GetString("LongAccSmoothing", resourceCulture);
            }
        }
        
        internal static string MainCarData {
            get {
                return ResourceManager.GetString("MainCarData", resourceCulture);
            }
        }
        
        internal static string MeasurementPoints {
            get {
                return ResourceManager.GetString("MeasurementPoints", resourceCulture);
            }
        }
        
        internal static string MinimumSpeedThreshold {
            get {
                return ResourceManager.GetString("MinimumSpeedThreshold", resourceCulture);
            }
        }
        
        internal static string Output {
            get {
                return ResourceManager.GetString("Output", resourceCulture);
            }
        }
        
        /// <summary>
        /// The caption keys here, XAccelOffsetCaption and YawRateOffsetCaption all carry the
        /// Caption suffix in the key itself. A resource entry without the suffix would not be
        /// found.
        /// </summary>
        internal static string PitchRateOffsetCaption {
            get {
                return ResourceManager.GetString("PitchRateOffsetCaption", resourceCulture);
            }
        }
        
        internal static string SmoothingDistance {
            get {
                return ResourceManager.GetString("SmoothingDistance", resourceCulture);
            }
        }
        
        internal static string StartEndTimeMisMatch {
            get {
                return ResourceManager.GetString("StartEndTimeMisMatch", resourceCulture);
            }
        }
        
        internal static string Subject {
            get {
                return ResourceManager.GetString("Subject", resourceCulture);
            }
        }
        
        internal static string SubjectVehicleOffset {
            get {
                return ResourceManager.GetString("SubjectVehicleOffset", resourceCulture);
            }
        }
        
        internal static string Target {
            get {
                return ResourceManager.GetString("Target", resourceCulture);
            }
        }
        
        internal static string TargetCarData {
            get {
                return ResourceManager.GetString("TargetCarData", resourceCulture);
            }
        }
        
        internal static string TargetVehicleFile {
            get {
                return ResourceManager.GetString("TargetVehicleFile", resourceCulture);
            }
        }
        
        internal static string TargetVehicleOffset {
            get {
                return ResourceManager.GetString("TargetVehicleOffset", resourceCulture);
            }
        }
        
        internal static string TimeRange {
            get {
                return ResourceManager.GetString("TimeRange", resourceCulture);
            }
        }
        
        internal static string TimeToCrossOutputChannel {
            get {
                return ResourceManager.GetString("TimeToCrossOutputChannel", resourceCulture);
            }
        }
        
        internal static string TimeToCrossTwoOutputChannel {
            get {
                return ResourceManager.GetString("TimeToCrossTwoOutputChannel", resourceCulture);
            }
        }
        
        internal static string Title {
            get {
                return ResourceManager.GetString("Title", resourceCulture);
            }
        }
        
        internal static string TrueHeadingSmoothingLevel {
            get {
                return ResourceManager.GetString("TrueHeadingSmoothingLevel", resourceCulture);
            }
        }
        
        /// <summary>
        /// Mode1 and Mode2 are two separate keys, and the lowercase "help" is part of each. A
        /// culture that translates only one of them falls back for the other on its own.
        /// </summary>
        internal static string TrueHeadingSmoothingLevelhelpMessageMode1 {
            get {
                return ResourceManager.GetString("TrueHeadingSmoothingLevelhelpMessageMode1", resourceCulture);
            }
        }
        
        internal static string TrueHeadingSmoothingLevelhelpMessageMode2 {
            get {
                return ResourceManager.GetString("TrueHeadingSmoothingLevelhelpMessageMode2", resourceCulture);
            }
        }
        
        /// <summary>
        /// The key is the literal "TTC2Smooting", so the resource entry must use that exact
        /// spelling for the lookup to succeed.
        /// </summary>
        internal static string TTC2Smooting {
            get {
                return ResourceManager.GetString("TTC2Smooting", resourceCulture);
            }
        }
        
        /// <summary>
        /// Unit labels such as this and UnitMetre come back as whatever text the selected culture's
        /// resources hold. They are not built from the values they label.
        /// </summary>
        internal static string UnitKmh {
            get {
                return ResourceManager.GetString("UnitKmh", resourceCulture);
            }
        }
        
        internal static string UnitMetre {
            get {
                return ResourceManager.GetString("UnitMetre", resourceCulture);
            }
        }
        
        internal static string UseHeadingLock {
            get {
                return ResourceManager.GetString("UseHeadingLock", resourceCulture);
            }
        }
        
        internal static string VehicleMeasurementPoint {
            get {
                return ResourceManager.GetString("VehicleMeasurementPoint", resourceCulture);
            }
        }
        
        internal static string XAccelOffsetCaption {
            get {
                return ResourceManager.GetString("XAccelOffsetCaption", resourceCulture);
            }
        }
        
        internal static string XOffset {
            get {
                return ResourceManager.GetString("XOffset", resourceCulture);
            }
        }
        
        internal static string YawRateFilterCutOffFrequency {
            get {
                return ResourceManager.GetString("YawRateFilterCutOffFrequency", resourceCulture);
            }
        }
        
        internal static string YawRateOffsetCaption {
            get {
                return ResourceManager.GetString("YawRateOffsetCaption", resourceCulture);
            }
        }
        
        /// <summary>
        /// As with every property above, the result is not cached here. Each read calls GetString
        /// again, and the ResourceManager serves it from its loaded resource sets.
        /// </summary>
        internal static string YOffset {
            get {
                return ResourceManager.GetString("YOffset", resourceCulture);
            }
        }
    }
}
