/*
 * Resolves the tools service from Prism's container on every property read.
 */
using Prism.Ioc;
namespace MiveLia.Modules.ExternalTools.Api
{
    public static class Services
    {
        public static IExternalToolsService ExternalToolsService =>
            ContainerLocator.Container.Resolve<IExternalToolsService>();
    }
}
