/*
 * Exposes the timeline service, resolved from Prism's container on each access.
 */
using Prism.Ioc;

namespace MiveLia.Modules.Timeline.Api
{
    public static class Services
    {
        /// <summary>
        /// Prism's container locator must be initialized before this is read.
        /// </summary>
        public static ITimelineService TimelineService => ContainerLocator.Container.Resolve<ITimelineService>();
    }
}
