namespace MiveLia.Viper.ViewModels
{
    public static class BuildConfigurationProxy
    {
        public static bool IsDebugBuild
        {
            get
            {
#if DEBUG
                return true;
#else
                return false;
#endif
            }
        }
    }
}
