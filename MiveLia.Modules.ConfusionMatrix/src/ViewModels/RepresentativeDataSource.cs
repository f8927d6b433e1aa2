/*
 * Selects where MatchSessions gets session files: a folder scan or a project file.
 */
namespace MiveLia.Modules.ConfusionMatrix.ViewModels
{
    public enum RepresentativeDataSource
    {
        RecursiveDirectorySearch = 0,
        ExternalProjectFile = 1,
    }
}
