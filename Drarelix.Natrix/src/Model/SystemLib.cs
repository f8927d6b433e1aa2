using Drarelix.Natrix.Utils;

namespace Drarelix.Natrix.Model
{
    /// <summary>
    /// Configurable components in the Natrix VN system to extend the Natrix compiler.
    /// </summary>
    public sealed class SystemLib
    {
    }
}
