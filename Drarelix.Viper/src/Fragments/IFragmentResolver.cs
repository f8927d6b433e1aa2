/*
 * Asynchronously resolves an UnresolvedFragment to an IFragment; it also declares a delegate that
 * maps a unit id to a string.
 */
using System.Threading.Tasks;

namespace Drarelix.Viper.Fragments
{
    public interface IFragmentResolver
    {
        Task<IFragment> ResolveFragmentAsync(UnresolvedFragment unresolved);
    }

    public delegate string GetRelativeUnitDirectory(string unitId);
}
