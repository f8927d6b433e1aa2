/*
 * Resolves ISolutionExplorerService from Prism's ContainerLocator on each access; nothing is
 * cached.
 */
using Prism.Ioc;

namespace MiveLia.Modules.SolutionExplorer.Api;

public static class Services
{
    public static ISolutionExplorerService SolutionExplorerService
    {
        get { return ContainerLocator.Container.Resolve<ISolutionExplorerService>(); }
    }
}
