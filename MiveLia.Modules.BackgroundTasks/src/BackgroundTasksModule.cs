/*
 * Adds the background task feature to a Prism application. RegisterTypes creates one shared task
 * service. OnInitialized migrates user settings, loads the implicit templates and creates the task
 * list view.
 */
using MiveLia.Modules.BackgroundTasks.Api;
using MiveLia.Modules.BackgroundTasks.Services;
using MiveLia.Modules.BackgroundTasks.Views;
using MiveLia.Shell.Api.Services;
using MiveLia.Wpf.Utils;
using Prism.Ioc;
using Prism.Modularity;
using System;

namespace MiveLia.Modules.BackgroundTasks
{
    [Module(ModuleName = "BackgroundTasksModule")]
    public class BackgroundTasksModule : IModule
    {
        public void OnInitialized(IContainerProvider containerProvider)
        {
            // UpgradeRequired defaults to True, so after a version change the previous user
            // settings are copied in once, and then the flag is saved as false.
            if (Properties.Settings.Default.UpgradeRequired)
            {
                Properties.Settings.Default.Upgrade();
                Properties.Settings.Default.UpgradeRequired = false;
                Properties.Settings.Default.Save();
            }

            containerProvider.Resolve<IResourceService>().AddResource("/Resources/ImplicitTemplates.xaml");

            // Resolving the view runs its constructor, which hooks application deactivation; the
            // instance itself is not kept.
            containerProvider.Resolve<TaskList>();

            Properties.Settings.Default.AutoSaveChanges(TimeSpan.FromSeconds(1));
        }

        public void RegisterTypes(IContainerRegistry container)
        {
            // A singleton, so every caller shares one task list and one HaveRunningTasks flag.
            container.RegisterSingleton<ITaskService, TaskService>();

        }
    }
}
