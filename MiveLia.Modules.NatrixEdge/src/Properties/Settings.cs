/*
 * Supplies the public parameterless constructor that the shared default instance is created with.
 */
namespace MiveLia.Modules.NatrixEdge.Properties
{
    internal sealed partial class Settings
    {
        public Settings()
        {
        }
    }
}
