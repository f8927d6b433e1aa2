/*
 * Defines importing session files into a database; the set holds each path once.
 */
using System.Collections.Generic;

namespace MiveLia.Modules.DataImport.Api;

public interface IDatabase
{
    void ImportSessions(HashSet<string> sessionFilePaths, string absolutePathToImportRootFolder);
}
