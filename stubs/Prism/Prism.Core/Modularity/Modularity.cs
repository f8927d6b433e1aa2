// Stand-in for Prism.Modularity (Prism packages): modules, their attributes, the catalog that
// orders them by dependency, and the manager that initialises them.
using System.Collections.ObjectModel;
using System.Reflection;
using Prism.Ioc;

namespace Prism.Modularity
{
    public interface IModule
    {
        void RegisterTypes(IContainerRegistry containerRegistry);
        void OnInitialized(IContainerProvider containerProvider);
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ModuleAttribute : Attribute
    {
        public string ModuleName { get; set; }
        public bool OnDemand { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class ModuleDependencyAttribute : Attribute
    {
        public ModuleDependencyAttribute(string moduleName)
        {
            ModuleName = moduleName;
        }

        public string ModuleName { get; }
    }

    public enum InitializationMode
    {
        WhenAvailable,
        OnDemand
    }

    /// <summary>
    /// Prism's ModuleState also has LoadingTypes, ReadyForInitialization and Initializing; here a
    /// module is only ever NotStarted or Initialized.
    /// </summary>
    public enum ModuleState
    {
        NotStarted,
        Initialized
    }

    public interface IModuleInfo
    {
        string ModuleName { get; set; }
        string ModuleType { get; set; }
        Collection<string> DependsOn { get; set; }
        InitializationMode InitializationMode { get; set; }
        ModuleState State { get; set; }
    }

    public class ModuleInfo : IModuleInfo
    {
        public ModuleInfo()
        {
        }

        /// <summary>
        /// Describes a module class from its [Module] and [ModuleDependency] attributes.
        /// </summary>
        public ModuleInfo(Type moduleType)
        {
            var attribute = moduleType.GetCustomAttribute<ModuleAttribute>();
            ModuleName = attribute?.ModuleName ?? moduleType.Name;
            ModuleType = moduleType.AssemblyQualifiedName;
            InitializationMode = attribute?.OnDemand == true ? InitializationMode.OnDemand : InitializationMode.WhenAvailable;
            foreach (var dependency in moduleType.GetCustomAttributes<ModuleDependencyAttribute>())
                DependsOn.Add(dependency.ModuleName);
        }

        public string ModuleName { get; set; }
        public string ModuleType { get; set; }
        public Collection<string> DependsOn { get; set; } = new Collection<string>();
        public InitializationMode InitializationMode { get; set; }
        public ModuleState State { get; set; }
    }

    public interface IModuleCatalog
    {
        IEnumerable<IModuleInfo> Modules { get; }
        IModuleCatalog AddModule(IModuleInfo moduleInfo);
        void Initialize();
    }

    /// <summary>
    /// The modules of the application; <see cref="Initialize"/> puts them in dependency order.
    /// </summary>
    public class ModuleCatalog : IModuleCatalog
    {
        private List<IModuleInfo> _modules = new List<IModuleInfo>();

        public IEnumerable<IModuleInfo> Modules => _modules;

        public IModuleCatalog AddModule(IModuleInfo moduleInfo)
        {
            if (_modules.Any(m => m.ModuleName == moduleInfo.ModuleName))
                throw new InvalidOperationException($"A module named '{moduleInfo.ModuleName}' is already in the catalog.");
            _modules.Add(moduleInfo);
            return this;
        }

        /// <summary>
        /// Sorts the modules so that each comes after the modules it depends on; throws on a missing
        /// dependency or a cycle.
        /// </summary>
        public virtual void Initialize()
        {
            var byName = _modules.ToDictionary(m => m.ModuleName);
            var sorted = new List<IModuleInfo>();
            var visiting = new HashSet<string>();
            var done = new HashSet<string>();

            void Visit(IModuleInfo module)
            {
                if (done.Contains(module.ModuleName))
                    return;
                if (!visiting.Add(module.ModuleName))
                    throw new InvalidOperationException($"Cyclic module dependency at '{module.ModuleName}'.");
                foreach (var dependency in module.DependsOn)
                {
                    if (!byName.TryGetValue(dependency, out var required))
                        throw new InvalidOperationException($"Module '{module.ModuleName}' depends on '{dependency}', which is not in the catalog.");
                    Visit(required);
                }
                visiting.Remove(module.ModuleName);
                done.Add(module.ModuleName);
                sorted.Add(module);
            }

            foreach (var module in _modules)
                Visit(module);
            _modules = sorted;
        }
    }

    public static class ModuleCatalogExtensions
    {
        public static IModuleCatalog AddModule<T>(this IModuleCatalog catalog) where T : IModule
            => catalog.AddModule(new ModuleInfo(typeof(T)));
    }

    /// <summary>
    /// Prism's module manager also raises LoadModuleCompleted and download progress events; this
    /// interface has no events, so callers learn of failures only from the exception thrown by Run
    /// or LoadModule.
    /// </summary>
    public interface IModuleManager
    {
        IEnumerable<IModuleInfo> Modules { get; }
        void Run();
        void LoadModule(string moduleName);
    }

    /// <summary>
    /// Creates each module through the container, lets it register its types, then initialises it;
    /// modules go in catalog order.
    /// </summary>
    public class ModuleManager : IModuleManager
    {
        private readonly IContainerExtension _container;
        private readonly IModuleCatalog _catalog;

        public ModuleManager(IContainerExtension container, IModuleCatalog catalog)
        {
            _container = container;
            _catalog = catalog;
        }

        public IEnumerable<IModuleInfo> Modules => _catalog.Modules;

        public void Run()
        {
            _catalog.Initialize();
            foreach (var module in _catalog.Modules.Where(m => m.InitializationMode == InitializationMode.WhenAvailable).ToList())
                Load(module);
        }

        public void LoadModule(string moduleName)
        {
            var module = _catalog.Modules.FirstOrDefault(m => m.ModuleName == moduleName)
                ?? throw new InvalidOperationException($"Module '{moduleName}' is not in the catalog.");
            foreach (var dependency in module.DependsOn)
                LoadModule(dependency);
            Load(module);
        }

        private void Load(IModuleInfo info)
        {
            if (info.State == ModuleState.Initialized)
                return;
            var type = Type.GetType(info.ModuleType, throwOnError: true);
            // An exception from resolving or initialising the module propagates unchanged, whereas
            // Prism wraps it in a ModuleInitializeException.
            var module = (IModule)_container.Resolve(type);
            module.RegisterTypes(_container);
            module.OnInitialized(_container);
            info.State = ModuleState.Initialized;
        }
    }
}
