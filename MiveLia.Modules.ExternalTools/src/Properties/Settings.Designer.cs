namespace MiveLia.Modules.ExternalTools.Properties {
    
    
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Editors.SettingsDesigner.SettingsSingleFileGenerator", "17.4.0.0")]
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
        [global::System.Configuration.DefaultSettingValueAttribute("<?xml version=\"1.0\" encoding=\"UTF-8\"?>\r\n<ExternalTools>\r\n\t<MenuItem>\r\n\t\t<MenuPath>R" +
            "un Script</MenuPath>\r\n\t\t<Command>python \"$FILE_PATH\"</Command>\r\n\t\t<MenuCon" +
            "text>/Explorer/FileMenu</MenuContext>\r\n\t\t<FilePattern>*.py</FilePattern>\r\n\t\t<Shell" +
            ">CmdKeep</Shell>\r\n\t\t<ConfirmDialog>False</ConfirmDialog>\r\n\t</MenuItem>\r\n\t<MenuItem>" +
            "\r\n\t\t<MenuPath>Make All</MenuPath>\r\n\t\t<Command>make all</Command>\r\n\t\t<MenuContex" +
            "t>/Explorer/FileMenu</MenuContext>\r\n\t\t<FilePattern>Makefile</FilePattern>\r\n\t\t<Shell>" +
            "BuiltInKeep</Shell>\r\n\t\t<ConfirmDialog>False</ConfirmDialog>\r\n\t</MenuItem>\r\n\t<MenuIte" +
            "m>\r\n\t\t<MenuPath>Make Clean</MenuPath>\r\n\t\t<Command>make clean</Command>\r\n\t\t<MenuCo" +
            "ntext>/Explorer/FileMenu</MenuContext>\r\n\t\t<FilePattern>Makefile</FilePattern>\r\n\t\t<Shel" +
            "l>BuiltInKeep</Shell>\r\n\t\t<ConfirmDialog>False</ConfirmDialog>\r\n\t</MenuItem>\r\n\t<MenuIt" +
            "em>\r\n\t\t<MenuPath>Open with/Notepad++</MenuPath>\r\n\t\t<Command>\"C:\\Program Files" +
            "\\Notepad++\\notepad++.exe\" \"$FILE_PATH\"</Command>\r\n\t\t<MenuContext>/Expl" +
            "orer/FileMenu</MenuContext>\r\n\t\t<FilePattern>*.*</FilePattern>\r\n\t\t<Shell>None</Shell>" +
            "\r\n\t\t<ConfirmDialog>False</ConfirmDialog>\r\n\t</MenuItem>\r\n\t<MenuItem>\r\n\t\t<MenuPath>O" +
            "pen Shell</MenuPath>\r\n\t\t<Command/>\r\n\t\t<MenuContext>/Explorer/DirectoryMenu</MenuCon" +
            "text>\r\n\t\t<FilePattern/>\r\n\t\t<Shell>BuiltInKeep</Shell>\r\n\t\t<ConfirmDialog>False</Conf" +
            "irmDialog>\r\n\t</MenuItem>\r\n\t<MenuItem>\r\n\t\t<MenuPath>Run Script Dialog...</MenuPath>\r\n\t" +
            "\t<Command>python \"$FILE_PATH\"</Command>\r\n\t\t<MenuContext>/Explorer/FileMenu</Me" +
            "nuContext>\r\n\t\t<FilePattern>*.py</FilePattern>\r\n\t\t<Shell>CmdKeep</Shell>\r\n\t\t<Confirm" +
            "Dialog>True</ConfirmDialog>\r\n\t</MenuItem>\r\n\t<EnvironmentVariable>\r\n\t\t<Name>STUDIO_CYG" +
            "_BIN</Name>\r\n\t\t<Value>C:\\cygwin64\\bin</Value>\r\n\t\t<Assignment>Replace</Assignment>\r\n\t<" +
            "/EnvironmentVariable>\r\n</ExternalTools>")]
        public string ExternalToolsXml {
            get {
                return ((string)(this["ExternalToolsXml"]));
            }
            set {
                this["ExternalToolsXml"] = value;
            }
        }
    }
}
