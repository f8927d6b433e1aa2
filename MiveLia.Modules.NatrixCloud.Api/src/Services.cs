/*
 * Resolves the cloud service from Prism's container on each access, so the container must be set
 * up before this property is read.
 */
using Prism.Ioc;

namespace MiveLia.Modules.NatrixCloud.Api;

public static class Services
{
    public static ICloudService CloudService => ContainerLocator.Container.Resolve<ICloudService>();
}
