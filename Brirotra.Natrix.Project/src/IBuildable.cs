/*
 * Anything that builds an array buffer from a factory scope.
 */
using Drarelix.Natrix.Factory;
using Drarelix.Natrix.Object.Expressions;

namespace Brirotra.Natrix.Project
{
    public interface IBuildable
    {
        IArrayBuffer Build(IFactoryScope factory);
    }
}
