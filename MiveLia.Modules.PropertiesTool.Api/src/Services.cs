/*
 * Gives static access to the properties service resolved from Prism's container.
 */
using Prism.Ioc;

namespace MiveLia.Modules.PropertiesTool.Api
{
    public static class Services
    {
        public static IPropertiesService PropertiesService => ContainerLocator.Container.Resolve<IPropertiesService>();
    }

}
