/*
 * Representative data source: a directory search or an external project file.
 */
namespace Brirotra.Natrix.Project
{
    public enum SyntiantRepresentativeDataSource
    {
        RecursiveDirectorySearch,
        ExternalProjectFile,
    }
}
