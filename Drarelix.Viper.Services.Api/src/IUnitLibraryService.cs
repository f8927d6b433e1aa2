/*
 * Declares a service that yields unit libraries asynchronously, loaded from built-in library names
 * and from custom library paths.
 */
using System.Collections.Generic;
using Brirotra;
using Drarelix.Viper.Model;

namespace  Drarelix.Viper.Services.Api;

public interface IUnitLibraryService
{
    IAsyncEnumerable<UnitLibrary> LoadUnitLibrariesAsync(
            IEnumerable<string> builtInLibraryNames,
            IEnumerable<FileSystemPath> customLibraryPaths );
}
