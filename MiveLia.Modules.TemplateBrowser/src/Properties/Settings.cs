namespace MiveLia.Modules.TemplateBrowser.Properties {
    
    /// <summary>
    /// Settings of the template browser. TemplatesDataUrl is where the project template list is
    /// fetched from; it points at this machine by default.
    /// </summary>
    internal sealed partial class Settings : global::System.Configuration.ApplicationSettingsBase {
        
        private static Settings defaultInstance = ((Settings)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new Settings())));
        
        public static Settings Default {
            get {
                return defaultInstance;
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("http://localhost:8080/v1/Data/Object")]
        public string TemplatesDataUrl {
            get {
                return ((string)(this["TemplatesDataUrl"]));
            }
        }
    }
}
