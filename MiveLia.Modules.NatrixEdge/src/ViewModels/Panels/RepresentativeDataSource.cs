/*
 * Two sources of representative data: a recursive directory search or an external project file.
 */
namespace MiveLia.Modules.NatrixEdge.ViewModels.Panels
{
    public enum RepresentativeDataSource
    {
        RecursiveDirectorySearch,
        ExternalProjectFile,
    }
}
