/*
 * Delegate taking a unit id and a relative path and returning a string.
 */
namespace Drarelix.Viper.Fragments
{
    public delegate string ReadRelativeUnitFile(string unitId, string relativePath);
}
