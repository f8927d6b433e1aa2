/*
 * Units by name, plus a typed resolve constrained to Unit subclasses.
 */
using Drarelix.Natrix.Model;
using System.Collections.Generic;

namespace Drarelix.Natrix.ResourceManager
{
    public interface IUnitLibrary : IReadOnlyDictionary<string, Unit>
    {
        T ResolveUnit<T>(string name) where T : Unit;
    }
}
