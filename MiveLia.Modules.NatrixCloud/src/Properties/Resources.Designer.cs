namespace MiveLia.Modules.NatrixCloud.Properties {
    
    
    /// <summary>
    ///   A strongly-typed resource class, for looking up localized strings, etc.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "17.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class Resources {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        internal Resources() {
        }
        
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    resourceMan = new global::System.Resources.ResourceManager("MiveLia.Modules.NatrixCloud.Properties.Resources", typeof(Resources).Assembly);
                }
                return resourceMan;
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Local Cloud.
        /// </summary>
        internal static string DefaultCloudName {
            get {
                return ResourceManager.GetString("DefaultCloudName");
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to http://localhost:5080/.
        /// </summary>
        internal static string DefaultCloudUri {
            get {
                return ResourceManager.GetString("DefaultCloudUri");
            }
        }
    }
}
