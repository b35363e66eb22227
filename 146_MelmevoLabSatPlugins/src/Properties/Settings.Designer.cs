namespace Melmevo.LabSat.Plugins.Properties {
    
    
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Editors.SettingsDesigner.SettingsSingleFileGenerator", "15.6.0.0")]
    public sealed partial class Settings : global::System.Configuration.ApplicationSettingsBase {
        
        private static Settings defaultInstance = ((Settings)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new Settings())));
        
        public static Settings Default {
            get {
                return defaultInstance;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string GpsColdstart {
            get {
                return ((string)(this["GpsColdstart"]));
            }
            set {
                this["GpsColdstart"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool GpsCustomColdstart {
            get {
                return ((bool)(this["GpsCustomColdstart"]));
            }
            set {
                this["GpsCustomColdstart"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("None")]
        public global::Melmevo.LabSat.Plugins.GpsMonitor.GpsMonitorColdstartOptions GpsCustomColdstartFormat {
            get {
                return ((global::Melmevo.LabSat.Plugins.GpsMonitor.GpsMonitorColdstartOptions)(this["GpsCustomColdstartFormat"]));
            }
            set {
                this["GpsCustomColdstartFormat"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string GpsCustomColdstartCommand {
            get {
                return ((string)(this["GpsCustomColdstartCommand"]));
            }
            set {
                this["GpsCustomColdstartCommand"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("LabSat3")]
        public global::Melmevo.LabSat.Plugins.GpsMonitor.GpsMonitorOptions GpsMonitor {
            get {
                return ((global::Melmevo.LabSat.Plugins.GpsMonitor.GpsMonitorOptions)(this["GpsMonitor"]));
            }
            set {
                this["GpsMonitor"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool SoftwareUpgraded {
            get {
                return ((bool)(this["SoftwareUpgraded"]));
            }
            set {
                this["SoftwareUpgraded"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool VideoCompatibilityMode {
            get {
                return ((bool)(this["VideoCompatibilityMode"]));
            }
            set {
                this["VideoCompatibilityMode"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public global::System.Collections.Specialized.StringCollection EnabledPlugins {
            get {
                return ((global::System.Collections.Specialized.StringCollection)(this["EnabledPlugins"]));
            }
            set {
                this["EnabledPlugins"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("COM1")]
        public string GpsComPort {
            get {
                return ((string)(this["GpsComPort"]));
            }
            set {
                this["GpsComPort"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public string GpsBaudRate {
            get {
                return ((string)(this["GpsBaudRate"]));
            }
            set {
                this["GpsBaudRate"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool Visible {
            get {
                return ((bool)(this["Visible"]));
            }
            set {
                this["Visible"] = value;
            }
        }
    }
}
