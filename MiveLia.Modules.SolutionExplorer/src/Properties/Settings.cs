/*
 * Per-user settings of the solution explorer, stored through the .NET ApplicationSettingsBase.
 * Each property reads and writes a value under its own key through the base indexer and casts it
 * back to its declared type. Values changed here are kept in memory until the settings are saved.
 * The boolean settings default to true and the last workspace directory to an empty string; the
 * two recent lists hold DocumentReferenceSetting arrays and declare no default.
 */
namespace MiveLia.Modules.SolutionExplorer.Properties {
    
    /// <summary>
    /// User settings of the solution explorer: start-up, delete confirmation and the recent lists.
    /// </summary>
    internal sealed partial class Settings : global::System.Configuration.ApplicationSettingsBase {
        
        /// <summary>
        /// One shared instance, wrapped by Synchronized so that access to it from several threads
        /// is serialised.
        /// </summary>
        private static Settings defaultInstance = ((Settings)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new Settings())));
        
        public static Settings Default {
            get {
                return defaultInstance;
            }
        }
        
        /// <summary>
        /// User-scoped, so each user has their own value; it starts as true until set.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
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
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool OpenLastWorkspaceOnStartup {
            get {
                return ((bool)(this["OpenLastWorkspaceOnStartup"]));
            }
            set {
                this["OpenLastWorkspaceOnStartup"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool SendToRecycleBin {
            get {
                return ((bool)(this["SendToRecycleBin"]));
            }
            set {
                this["SendToRecycleBin"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool ConfirmFileDelete {
            get {
                return ((bool)(this["ConfirmFileDelete"]));
            }
            set {
                this["ConfirmFileDelete"] = value;
            }
        }
        
        /// <summary>
        /// Empty until a workspace directory has been stored.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string LastWorkspaceDirectory {
            get {
                return ((string)(this["LastWorkspaceDirectory"]));
            }
            set {
                this["LastWorkspaceDirectory"] = value;
            }
        }
        
        /// <summary>
        /// No default value is declared for this list; it is read and written as a whole array.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        public global::MiveLia.Modules.SolutionExplorer.Services.DocumentReferenceSetting[] RecentFiles {
            get {
                return ((global::MiveLia.Modules.SolutionExplorer.Services.DocumentReferenceSetting[])(this["RecentFiles"]));
            }
            set {
                this["RecentFiles"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        public global::MiveLia.Modules.SolutionExplorer.Services.DocumentReferenceSetting[] RecentWorkspaces {
            get {
                return ((global::MiveLia.Modules.SolutionExplorer.Services.DocumentReferenceSetting[])(this["RecentWorkspaces"]));
            }
            set {
                this["RecentWorkspaces"] = value;
            }
        }
    }
}
