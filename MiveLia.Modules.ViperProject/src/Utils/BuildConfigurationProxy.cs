namespace MiveLia.Modules.ViperProject.Utils
{
    public class BuildConfigurationProxy
    {
    #if DEBUG
        public bool IsDebugBuild => true;
    #else
        public bool IsDebugBuild => false;
    #endif
    }
}
