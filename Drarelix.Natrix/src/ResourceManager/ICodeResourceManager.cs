/*
 * Exposes the unit library and the code fragments, and loads library units from an assembly, a
 * directory, or a directory inside an IStorage. Each load returns a LibraryUnit array, and
 * allowUnitReplace defaults to true.
 */
using Drarelix.Natrix.ResourceManager.CodeResources;
using Drarelix.Natrix.Utils;
using System.Reflection;
using Drarelix.Natrix.Model.Parameters;
using static System.Runtime.InteropServices.JavaScript.JSType;
using Brirotra.Natrix.Storage;
using Drarelix.Natrix.Model;
using Drarelix.Natrix.Lexer;

namespace Drarelix.Natrix.ResourceManager;

public interface ICodeResourceManager
{
    IUnitLibrary UnitLibrary { get; }

    ICodeFragmentDictionary Fragments { get; }

    LibraryUnit[] LoadAssembly(Assembly assembly, bool allowUnitReplace = true);

    LibraryUnit[] LoadDirectory(string directory, bool allowUnitReplace = true);

    LibraryUnit[] LoadDirectory(IStorage storage, string directory, bool allowUnitReplace = true);
}
