namespace MiveLia.Modules.ViperProject.Properties {
    
    
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Editors.SettingsDesigner.SettingsSingleFileGenerator", "17.13.0.0")]
    internal sealed class Settings : global::System.Configuration.ApplicationSettingsBase {
        
        private static Settings defaultInstance = ((Settings)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new Settings())));
        
        public static Settings Default {
            get {
                return defaultInstance;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool ShowConnectionValues {
            get {
                return ((bool)(this["ShowConnectionValues"]));
            }
            set {
                this["ShowConnectionValues"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("127.0.0.1")]
        public string ExecuteRemoteDialog_Host {
            get {
                return ((string)(this["ExecuteRemoteDialog_Host"]));
            }
            set {
                this["ExecuteRemoteDialog_Host"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("pi")]
        public string ExecuteRemoteDialog_User {
            get {
                return ((string)(this["ExecuteRemoteDialog_User"]));
            }
            set {
                this["ExecuteRemoteDialog_User"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("10234")]
        public int ExecuteRemoteDialog_Port {
            get {
                return ((int)(this["ExecuteRemoteDialog_Port"]));
            }
            set {
                this["ExecuteRemoteDialog_Port"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("scp server.zip {User}@{Host}:{Location}/server.zip &&\r\nssh -t -t {User}@{Host} \\\"cd {Location} && unzip -o server.zip && make run\\\"")]
        public string ExecuteRemoteDialog_Command {
            get {
                return ((string)(this["ExecuteRemoteDialog_Command"]));
            }
            set {
                this["ExecuteRemoteDialog_Command"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("~/MiveLiaServer")]
        public string ExecuteRemoteDialog_Location {
            get {
                return ((string)(this["ExecuteRemoteDialog_Location"]));
            }
            set {
                this["ExecuteRemoteDialog_Location"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool ExecuteRemoteDialog_DoDeploy {
            get {
                return ((bool)(this["ExecuteRemoteDialog_DoDeploy"]));
            }
            set {
                this["ExecuteRemoteDialog_DoDeploy"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("Performance")]
        public string GraphUxExecutionProfile {
            get {
                return ((string)(this["GraphUxExecutionProfile"]));
            }
            set {
                this["GraphUxExecutionProfile"] = value;
            }
        }
    }
}
