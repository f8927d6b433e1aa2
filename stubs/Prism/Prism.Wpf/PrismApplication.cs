// Stand-in for PrismApplication (Prism.Wpf / Prism.DryIoc packages): the application start.
using System.Windows;
using Prism.Dialogs;
using Prism.Events;
using Prism.Ioc;
using Prism.Modularity;
using Prism.Mvvm;
using Prism.Navigation.Regions;

namespace Prism
{
    /// <summary>
    /// On startup: creates the container and module catalog, registers the Prism services and the
    /// application's types, creates and shows the shell, then initialises the modules.
    /// </summary>
    public abstract class PrismApplication : Application
    {
        public IContainerProvider Container => ContainerLocator.Container;

        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);
            Initialize();
            OnInitialized();
        }

        protected virtual void Initialize()
        {
            ContainerLocator.SetContainerExtension(CreateContainerExtension());
            var container = ContainerLocator.Current;
            var moduleCatalog = CreateModuleCatalog();
            container.RegisterInstance(typeof(IModuleCatalog), moduleCatalog);
            RegisterRequiredTypes(container);
            RegisterTypes(container);
            ConfigureModuleCatalog(moduleCatalog);

            var shell = CreateShell();
            if (shell != null)
            {
                if (ViewModelLocator.GetAutoWireViewModel(shell) == true && shell is FrameworkElement view && view.DataContext == null)
                    ViewModelLocator.AutoWire(view);
                // Unlike Prism.Wpf, no region manager is attached to the shell and no regions are
                // updated before the shell is initialised.
                InitializeShell(shell);
            }

            InitializeModules();
        }

        protected virtual IContainerExtension CreateContainerExtension() => new PrismContainer();

        protected virtual IModuleCatalog CreateModuleCatalog() => new ModuleCatalog();

        protected virtual void RegisterRequiredTypes(IContainerRegistry containerRegistry)
        {
            containerRegistry.RegisterSingleton<IEventAggregator, EventAggregator>();
            containerRegistry.RegisterSingleton<IDialogService, DialogService>();
            containerRegistry.RegisterSingleton<IModuleManager, ModuleManager>();
            containerRegistry.RegisterSingleton<IRegionManager, RegionManager>();
        }

        protected abstract void RegisterTypes(IContainerRegistry containerRegistry);

        protected virtual void ConfigureModuleCatalog(IModuleCatalog moduleCatalog)
        {
        }

        protected abstract Window CreateShell();

        protected virtual void InitializeShell(Window shell)
        {
            MainWindow = shell;
        }

        protected virtual void InitializeModules()
        {
            Container.Resolve<IModuleManager>().Run();
        }

        protected virtual void OnInitialized()
        {
            MainWindow?.Show();
        }
    }
}
