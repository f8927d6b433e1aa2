/*
 * Resolves ITemplateBrowserService from the Prism container on every property access.
 */
using Prism.Ioc;

namespace MiveLia.Modules.TemplateBrowser.Api;

public static class Services
{
    public static ITemplateBrowserService TemplateBrowserService => ContainerLocator.Container.Resolve<ITemplateBrowserService>();
}
