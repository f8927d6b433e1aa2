/*
 * Shared scope state: variables, an id factory and code resources.
 */
using Drarelix.Natrix.Factory;
using Drarelix.Natrix.ResourceManager;

namespace Drarelix.Natrix.Object;

public interface IGlobalScope
{
    Variables Variables { get; }

    IIdFactory IdFactory { get; }
    ICodeResourceManager Resources { get; }
}
