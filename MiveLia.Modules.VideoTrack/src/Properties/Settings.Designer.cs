namespace MiveLia.Modules.VideoTrack.Properties;

[global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
[global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Editors.SettingsDesigner.SettingsSingleFileGenerator", "17.4.0.0")]
internal sealed partial class Settings : global::System.Configuration.ApplicationSettingsBase
{
    private static Settings defaultInstance = ((Settings)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new Settings())));

    public static Settings Default
    {
        get
        {
            return defaultInstance;
        }
    }

    [global::System.Configuration.UserScopedSettingAttribute()]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Configuration.DefaultSettingValueAttribute("True")]
    public bool UpgradeRequired
    {
        get
        {
            return ((bool)(this["UpgradeRequired"]));
        }
        set
        {
            this["UpgradeRequired"] = value;
        }
    }

    [global::System.Configuration.UserScopedSettingAttribute()]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Configuration.DefaultSettingValueAttribute("Yellow")]
    public string SubtitleFontColor
    {
        get
        {
            return ((string)(this["SubtitleFontColor"]));
        }
        set
        {
            this["SubtitleFontColor"] = value;
        }
    }

    [global::System.Configuration.UserScopedSettingAttribute()]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Configuration.DefaultSettingValueAttribute("Arial")]
    public string SubtitleFontFamily
    {
        get
        {
            return ((string)(this["SubtitleFontFamily"]));
        }
        set
        {
            this["SubtitleFontFamily"] = value;
        }
    }

    [global::System.Configuration.UserScopedSettingAttribute()]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Configuration.DefaultSettingValueAttribute("False")]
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
    [global::System.Configuration.DefaultSettingValueAttribute("00:00:00.5000000")]
    public global::System.TimeSpan SubtitleDisplayLength {
        get {
            return ((global::System.TimeSpan)(this["SubtitleDisplayLength"]));
        }
        set {
            this["SubtitleDisplayLength"] = value;
        }
    }

    [global::System.Configuration.UserScopedSettingAttribute()]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Configuration.DefaultSettingValueAttribute("DuringLabel")]
    public string SubtitleMode {
        get {
            return ((string)(this["SubtitleMode"]));
        }
        set {
            this["SubtitleMode"] = value;
        }
    }

    [global::System.Configuration.UserScopedSettingAttribute()]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Configuration.DefaultSettingValueAttribute("20")]
    public double SubtitleFontSize {
        get {
            return ((double)(this["SubtitleFontSize"]));
        }
        set {
            this["SubtitleFontSize"] = value;
        }
    }
}
