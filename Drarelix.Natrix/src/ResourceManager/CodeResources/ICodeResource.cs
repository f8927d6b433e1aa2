/*
 * A keyed code resource that can depend on other code resources.
 */
using System.Collections.Generic;

namespace Drarelix.Natrix.ResourceManager.CodeResources;

public interface ICodeResource
{
    string Key { get; }

    ICollection<ICodeResource> Dependencies { get; }
}
