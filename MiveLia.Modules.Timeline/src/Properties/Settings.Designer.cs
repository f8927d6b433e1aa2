using MiveLia.Modules.Timeline.ViewModels;
using MiveLia.Modules.Timeline.ViewModels.Visualizers;

namespace MiveLia.Modules.Timeline.Properties {
    
    
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Editors.SettingsDesigner.SettingsSingleFileGenerator", "17.7.0.0")]
    internal sealed partial class Settings : global::System.Configuration.ApplicationSettingsBase {
        
        private static Settings defaultInstance = ((Settings)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new Settings())));
        
        public static Settings Default {
            get {
                return defaultInstance;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool UpgradeRequired {
            get {
                return ((bool)(this["UpgradeRequired"]));
            }
            set {
                this["UpgradeRequired"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("Elapsed")]
        public DisplayMode TimeDisplayMode {
            get {
                return ((DisplayMode)(this["TimeDisplayMode"]));
            }
            set {
                this["TimeDisplayMode"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool TrackUtilsPanelVisible {
            get {
                return ((bool)(this["TrackUtilsPanelVisible"]));
            }
            set {
                this["TrackUtilsPanelVisible"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("130")]
        public double TrackUtilsPanelHeight {
            get {
                return ((double)(this["TrackUtilsPanelHeight"]));
            }
            set {
                this["TrackUtilsPanelHeight"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("MoveToLabelBeginningOrEnd")]
        public NextPreviousLabelBehavior NextPreviousLabelBehavior {
            get {
                return ((NextPreviousLabelBehavior)(this["NextPreviousLabelBehavior"]));
            }
            set {
                this["NextPreviousLabelBehavior"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool EnableHardwareAcceleration {
            get {
                return ((bool)(this["EnableHardwareAcceleration"]));
            }
            set {
                this["EnableHardwareAcceleration"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool MonitorExternalImsessionFileChanges {
            get {
                return ((bool)(this["MonitorExternalImsessionFileChanges"]));
            }
            set {
                this["MonitorExternalImsessionFileChanges"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool MonitorExternalImsessionPayloadFileChanges {
            get {
                return ((bool)(this["MonitorExternalImsessionPayloadFileChanges"]));
            }
            set {
                this["MonitorExternalImsessionPayloadFileChanges"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool ShowTrackBorders {
            get {
                return ((bool)(this["ShowTrackBorders"]));
            }
            set {
                this["ShowTrackBorders"] = value;
            }
        }
    }
}
