/*
 * Keeps two per-user boolean settings, both true until changed, behind one shared instance whose
 * indexer reads and writes each value by its property name.
 */
namespace MiveLia.Modules.SyntaxEditor.Properties {
    
    /// <summary>
    /// User settings of the syntax editor: the upgrade flag and whether open files follow changes
    /// made to them on disk.
    /// </summary>
    internal sealed partial class Settings : global::System.Configuration.ApplicationSettingsBase {
        
        /// <summary>
        /// Wrapped by Synchronized so the one shared instance can be read and written from several
        /// threads; Default hands out this same object every time.
        /// </summary>
        private static Settings defaultInstance = ((Settings)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new Settings())));
        
        public static Settings Default {
            get {
                return defaultInstance;
            }
        }
        
        /// <summary>
        /// The indexer key must match the property name, because ApplicationSettingsBase looks the
        /// stored value up by that name.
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
        public bool MonitorExternalFileChanges {
            get {
                return ((bool)(this["MonitorExternalFileChanges"]));
            }
            set {
                this["MonitorExternalFileChanges"] = value;
            }
        }
    }
}
