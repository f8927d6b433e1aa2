namespace MiveLia.Modules.SolutionExplorer.Api;

/// <summary>
/// Default action for ShellObjects that associate extensions via registerd IDocumentExtensions
/// </summary>
public interface IDefaultAction
{
    /// <summary>
    /// Executes the default action for the object
    /// </summary>
    public void OnDefaultAction();
}
