/*
 * Each read resolves the task service from Prism's current container.
 */
using Prism.Ioc;

namespace MiveLia.Modules.BackgroundTasks.Api;

public static class Services
{
    public static ITaskService TaskService => ContainerLocator.Container.Resolve<ITaskService>();
}
