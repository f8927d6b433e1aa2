/*
 * Project view model that also exposes its job view model and its project type.
 */
namespace Brirotra.Natrix.Project
{
    public interface IProjectDocumentViewModel : IProject
    {
        IJobViewModel Job { get; }

        ProjectType ProjectType { get; }
    }
}
