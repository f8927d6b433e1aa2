namespace MiveLia.Modules.Analytics.Properties {

    internal sealed partial class Settings {

        /// <summary>
        /// Set once the consent dialog has been shown.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool TrackingConsentAsked {
            get {
                return ((bool)(this["TrackingConsentAsked"]));
            }
            set {
                this["TrackingConsentAsked"] = value;
            }
        }

        /// <summary>
        /// Where telemetry goes; by default this machine, so no run sends it anywhere else.
        /// </summary>
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("InstrumentationKey=00000000-0000-0000-0000-000000000000;IngestionEndpoint=http://localhost/")]
        public string TelemetryConnectionString {
            get {
                return ((string)(this["TelemetryConnectionString"]));
            }
        }
    }
}
