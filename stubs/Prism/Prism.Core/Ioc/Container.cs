// Stand-in for Prism.Ioc (Prism.Container.Abstractions and a container package): the container
// contracts, ContainerLocator, and a small container with constructor injection.
using System.Reflection;

namespace Prism.Ioc
{
    /// <summary>
    /// The Prism interface also has scoped, factory and multi-type registrations; this registry has
    /// only instance, singleton and transient type mappings, each keyed by type and optional name.
    /// </summary>
    public interface IContainerRegistry
    {
        IContainerRegistry RegisterInstance(Type type, object instance, string name = null);
        IContainerRegistry RegisterSingleton(Type from, Type to, string name = null);
        IContainerRegistry Register(Type from, Type to, string name = null);
        bool IsRegistered(Type type, string name = null);
    }

    public interface IContainerProvider
    {
        object Resolve(Type type);
        object Resolve(Type type, params (Type Type, object Instance)[] parameters);
        object Resolve(Type type, string name);
    }

    public interface IContainerExtension : IContainerProvider, IContainerRegistry
    {
    }

    /// <summary>
    /// Holds the application's container.
    /// </summary>
    public static class ContainerLocator
    {
        public static IContainerExtension Current { get; private set; }

        public static IContainerProvider Container => Current;

        public static void SetContainerExtension(IContainerExtension container) => Current = container;

        public static void ResetContainer() => Current = null;
    }

    /// <summary>
    /// A small container: transient, singleton and instance registrations, optionally named.
    /// Unregistered concrete classes are built too. Constructors are chosen longest first, taking
    /// the first whose parameters can all be supplied.
    /// </summary>
    public class PrismContainer : IContainerExtension
    {
        private sealed class Registration
        {
            public Type To;
            public bool IsSingleton;
            public object Instance;
        }

        private readonly Dictionary<(Type, string), Registration> _registrations = new Dictionary<(Type, string), Registration>();

        public PrismContainer()
        {
            RegisterInstance(typeof(IContainerExtension), this);
            RegisterInstance(typeof(IContainerProvider), this);
            RegisterInstance(typeof(IContainerRegistry), this);
        }

        public IContainerRegistry RegisterInstance(Type type, object instance, string name = null)
        {
            lock (_registrations)
                _registrations[(type, name)] = new Registration { To = instance.GetType(), IsSingleton = true, Instance = instance };
            return this;
        }

        public IContainerRegistry RegisterSingleton(Type from, Type to, string name = null)
        {
            lock (_registrations)
                _registrations[(from, name)] = new Registration { To = to, IsSingleton = true };
            return this;
        }

        public IContainerRegistry Register(Type from, Type to, string name = null)
        {
            lock (_registrations)
                _registrations[(from, name)] = new Registration { To = to };
            return this;
        }

        public bool IsRegistered(Type type, string name = null)
        {
            lock (_registrations)
                return _registrations.ContainsKey((type, name));
        }

        public object Resolve(Type type) => Resolve(type, null, Array.Empty<(Type, object)>());

        public object Resolve(Type type, string name) => Resolve(type, name, Array.Empty<(Type, object)>());

        public object Resolve(Type type, params (Type Type, object Instance)[] parameters) => Resolve(type, null, parameters);

        private object Resolve(Type type, string name, (Type Type, object Instance)[] parameters)
        {
            Registration registration;
            lock (_registrations)
                _registrations.TryGetValue((type, name), out registration);

            if (registration == null)
            {
                if (name != null || !IsConstructible(type))
                    throw new InvalidOperationException($"No registration for {type}{(name == null ? "" : $" named '{name}'")}.");
                return Create(type, parameters);
            }

            if (!registration.IsSingleton)
                return Create(registration.To, parameters);

            lock (registration)
                return registration.Instance ??= Create(registration.To, parameters);
        }

        private static bool IsConstructible(Type type)
            => type.IsClass && !type.IsAbstract && !type.IsArray && type != typeof(string)
               && !typeof(Delegate).IsAssignableFrom(type) && !type.ContainsGenericParameters;

        private object Create(Type type, (Type Type, object Instance)[] parameters)
        {
            var constructors = type.GetConstructors().OrderByDescending(c => c.GetParameters().Length);
            foreach (var constructor in constructors)
            {
                var infos = constructor.GetParameters();
                if (!infos.All(p => CanSupply(p, parameters)))
                    continue;

                var arguments = infos.Select(p => Supply(p, parameters)).ToArray();
                return constructor.Invoke(arguments);
            }
            throw new InvalidOperationException($"No constructor of {type} can be satisfied by the container.");
        }

        private bool CanSupply(ParameterInfo parameter, (Type Type, object Instance)[] parameters)
            => parameters.Any(p => parameter.ParameterType.IsAssignableFrom(p.Type))
               || IsRegistered(parameter.ParameterType)
               || IsConstructible(parameter.ParameterType)
               || parameter.HasDefaultValue;

        private object Supply(ParameterInfo parameter, (Type Type, object Instance)[] parameters)
        {
            foreach (var supplied in parameters)
                if (parameter.ParameterType.IsAssignableFrom(supplied.Type))
                    return supplied.Instance;

            if (!IsRegistered(parameter.ParameterType) && parameter.HasDefaultValue)
                return parameter.DefaultValue;
            return Resolve(parameter.ParameterType);
        }
    }

    public static class ContainerRegistryExtensions
    {
        public static IContainerRegistry RegisterInstance<TInterface>(this IContainerRegistry registry, TInterface instance)
            => registry.RegisterInstance(typeof(TInterface), instance);

        public static IContainerRegistry RegisterSingleton<T>(this IContainerRegistry registry)
            => registry.RegisterSingleton(typeof(T), typeof(T));

        public static IContainerRegistry RegisterSingleton<TFrom, TTo>(this IContainerRegistry registry) where TTo : TFrom
            => registry.RegisterSingleton(typeof(TFrom), typeof(TTo));

        public static IContainerRegistry Register<T>(this IContainerRegistry registry)
            => registry.Register(typeof(T), typeof(T));

        public static IContainerRegistry Register<TFrom, TTo>(this IContainerRegistry registry) where TTo : TFrom
            => registry.Register(typeof(TFrom), typeof(TTo));

        public static bool IsRegistered<T>(this IContainerRegistry registry)
            => registry.IsRegistered(typeof(T));

        /// <summary>
        /// Registers a dialog view under a name (the view's class name by default) and the view model
        /// the dialog service creates for it.
        /// </summary>
        public static void RegisterDialog<TView, TViewModel>(this IContainerRegistry registry, string name = null)
            where TViewModel : Dialogs.IDialogAware
        {
            registry.Register(typeof(object), typeof(TView), name ?? typeof(TView).Name);
            Mvvm.ViewModelLocationProvider.Register<TView, TViewModel>();
        }

        /// <summary>
        /// Registers a view for navigation under a name (the view's class name by default).
        /// </summary>
        public static void RegisterForNavigation<TView>(this IContainerRegistry registry, string name = null)
            => registry.Register(typeof(object), typeof(TView), name ?? typeof(TView).Name);

        public static void RegisterForNavigation<TView, TViewModel>(this IContainerRegistry registry, string name = null)
        {
            registry.RegisterForNavigation<TView>(name);
            Mvvm.ViewModelLocationProvider.Register<TView, TViewModel>();
        }
    }

    public static class ContainerProviderExtensions
    {
        public static T Resolve<T>(this IContainerProvider provider) => (T)provider.Resolve(typeof(T));

        public static T Resolve<T>(this IContainerProvider provider, string name) => (T)provider.Resolve(typeof(T), name);

        public static T Resolve<T>(this IContainerProvider provider, params (Type Type, object Instance)[] parameters)
            => (T)provider.Resolve(typeof(T), parameters);
    }
}
