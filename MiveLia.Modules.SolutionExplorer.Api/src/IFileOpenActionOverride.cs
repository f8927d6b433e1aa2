namespace MiveLia.Modules.SolutionExplorer.Api;

/// <summary>
/// Lets a tree item take over the standard open.
/// </summary>
public interface IFileOpenActionOverride
{
    /// <summary>
    /// Executes when the item is opened in the standard way (double-clicked or enters pressed).
    /// </summary>
    /// <returns>Returns true to override the default action and implement a custom one</returns>
    public bool OverrideOnFileOpen();
}
