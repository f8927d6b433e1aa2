using QuaneniaSoftware.Shell;

namespace MiveLia.Modules.SolutionExplorer.Api;

/// <summary>
/// Wrapper for registering new object types in a non-intrusive way
/// </summary>
public interface IShellObjectWrapper
{
    /// <summary>
    /// The underlying shell object that the tree uses for this wrapper.
    /// </summary>
    IShellObject WrappedShellObject { get; }
}
