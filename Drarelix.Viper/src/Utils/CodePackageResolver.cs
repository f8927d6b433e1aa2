
/*
 * Delegate that returns a CodePackage for a given package name.
 */
namespace Drarelix.Viper.Utils
{
    public delegate CodePackage CodePackageResolver(string packageName);
}
