using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.ComponentModel;
using System.Linq;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using GalnoZo.Embryo.ReactiveUI.Internal;

namespace GalnoZo.Embryo.ReactiveUI;

/// <summary>
/// Base of view models whose properties follow model streams. The host is the one that created the
/// view model (see CreateHosted); without one, bindings activate at once and raise events inline.
/// Bindings subscribe while PropertyChanged has handlers, or always under auto-activation.
/// Validation errors are kept here; a view model that shows them implements INotifyDataErrorInfo
/// and hands on to HasErrors, ErrorsChanged and GetErrors.
/// </summary>
public abstract class ReactiveViewModel : IReactiveViewModel, IDisposable
{
    [ThreadStatic]
    private static IReactiveViewModelHost _currentHost;

    private readonly IReactiveViewModelHost _host;
    private readonly IScheduler _uiScheduler;
    private readonly CompositeDisposable _disposables = new();
    private readonly List<IReactiveBinding> _bindings = new();
    private readonly Dictionary<string, IValidatedReactiveBinding> _validatedBindings = new();
    private int _activationCount;

    /// <summary>
    /// A scheduler given here replaces the host's UI scheduler for this view model.
    /// </summary>
    protected ReactiveViewModel(IScheduler scheduler = null)
    {
        _host = _currentHost ?? DefaultHost.Instance;
        _uiScheduler = scheduler ?? _host.UiScheduler;
    }

    /// <summary>
    /// Runs create with the host as the current one, so view models made during the call take it.
    /// Hosts call this from HostViewModel.
    /// </summary>
    public static TViewModel CreateHosted<TViewModel>(IReactiveViewModelHost host, Func<TViewModel> create)
    {
        var previousHost = _currentHost;
        _currentHost = host;

        try
        {
            return create();
        }
        finally
        {
            _currentHost = previousHost;
        }
    }

    private event PropertyChangedEventHandler InternalPropertyChanged;

    public event PropertyChangedEventHandler PropertyChanged
    {
        add
        {
            InternalPropertyChanged += value;

            if (_activationCount++ == 0)
            {
                _bindings.ForEach(b => b.Activate());
            }
        }

        remove
        {
            InternalPropertyChanged -= value;

            if (--_activationCount == 0)
            {
                _bindings.ForEach(b => b.Deactivate());
            }
        }
    }

    public event EventHandler<DataErrorsChangedEventArgs> ErrorsChanged;

    public bool HasErrors => _validatedBindings.Values.Any(b => b.Errors.Count > 0);

    /// <summary>
    /// A null or empty name gives the errors of every property.
    /// </summary>
    public IEnumerable GetErrors(string propertyName)
    {
        if (string.IsNullOrEmpty(propertyName))
        {
            return _validatedBindings.Values.SelectMany(b => b.Errors).ToList();
        }

        return _validatedBindings.TryGetValue(propertyName, out var binding) ? binding.Errors : Array.Empty<string>();
    }

    public void RaisePropertyChanged(PropertyChangedEventArgs args)
    {
        InternalPropertyChanged?.Invoke(this, args);
    }

    public void RaiseErrorsChanged(DataErrorsChangedEventArgs args)
    {
        ErrorsChanged?.Invoke(this, args);
    }

    protected IReactiveOneWayBinding<T> CreateOneWayBinding<T>(IObservable<T> source, string propertyName = null)
    {
        return AddBinding(new ReactiveBinding<T>(source, this, propertyName, false, _uiScheduler, _host));
    }

    /// <summary>
    /// Values set by the view go to set; the view keeps showing them until the model sends another.
    /// </summary>
    protected IReactiveTwoWayBinding<T> CreateTwoWayBinding<T>(IObservable<T> source, Action<T> set, string propertyName = null)
    {
        return AddBinding(new ReactiveBinding<T>(source, this, propertyName, false, _uiScheduler, _host), set);
    }

    /// <summary>
    /// Values set by the view go to set; the view always shows the model's value.
    /// </summary>
    protected IReactiveTwoWayBinding<T> CreateRoundtripTwoWayBinding<T>(IObservable<T> source, Action<T> set, string propertyName = null)
    {
        return AddBinding(new ReactiveBinding<T>(source, this, propertyName, true, _uiScheduler, _host), set);
    }

    /// <summary>
    /// Only values without errors go to set; errors are shown through GetErrors.
    /// </summary>
    protected IReactiveTwoWayBinding<T> CreateValidatedTwoWayBinding<T>(
        IObservable<T> source,
        Func<T, IEnumerable<string>> getErrors,
        Action<T> set,
        string propertyName)
    {
        return CreateValidatedTwoWayBinding<T, object>(source, null, (_, value) => getErrors(value), set, propertyName);
    }

    /// <summary>
    /// Errors are checked against the latest context as well, and checked again when it changes.
    /// </summary>
    protected IReactiveTwoWayBinding<T> CreateValidatedTwoWayBinding<T, TContext>(
        IObservable<T> source,
        IObservable<TContext> context,
        Func<TContext, T, IEnumerable<string>> getErrors,
        Action<T> set,
        string propertyName)
    {
        var binding = new ValidatedReactiveTwoWayBinding<T, TContext>(
            source, this, context, getErrors, propertyName, false, _uiScheduler, _host);
        _validatedBindings[propertyName] = binding;
        return AddBinding(binding, set);
    }

    /// <summary>
    /// Each source value keeps the current view model when equals says it matches; otherwise a new
    /// one is made and the old one disposed.
    /// </summary>
    protected IReactiveOneWayBinding<TViewModel> CreateOneWayAsViewModelBinding<TSource, TViewModel>(
        IObservable<TSource> source,
        Func<TSource, TViewModel> createViewModelFromSource,
        Func<TViewModel, TSource, bool> equals,
        string propertyName = null)
    {
        var current = new SerialDisposable();
        var hasViewModel = false;
        TViewModel viewModel = default;

        AddDisposable(current);

        return CreateOneWayBinding(
            source.Select(value =>
            {
                if (!hasViewModel || !equals(viewModel, value))
                {
                    viewModel = _host.HostViewModel(() => createViewModelFromSource(value));
                    hasViewModel = true;
                    current.Disposable = viewModel as IDisposable;
                }

                return viewModel;
            }),
            propertyName);
    }

    protected IReactiveList<T> BindList<T>(IObservable<IImmutableList<T>> source)
    {
        return AddDisposable(new ReactiveList<T, T>(source, v => v, (a, b) => Equals(a, b), false, _host, _uiScheduler));
    }

    /// <summary>
    /// View models are kept while match pairs them with a value, made by create for new values and
    /// disposed when their value goes.
    /// </summary>
    protected IReactiveList<TViewModel> BindListAsViewModels<TValue, TViewModel>(
        IObservable<IImmutableList<TValue>> source,
        Func<TValue, TViewModel> create,
        Func<TViewModel, TValue, bool> match)
    {
        return AddDisposable(new ReactiveList<TValue, TViewModel>(source, create, match, true, _host, _uiScheduler));
    }

    /// <summary>
    /// With executeOnUiScheduler the action is queued on the UI scheduler instead of run inside
    /// Execute.
    /// </summary>
    protected IReactiveCommand BindCommand(Action execute, IObservable<bool> canExecute = null, bool executeOnUiScheduler = false)
    {
        var command = AddDisposable(new ReactiveCommand(canExecute, _uiScheduler, _host));
        AddDisposable(command.Subscribe(() => Run(execute, executeOnUiScheduler)));
        return command;
    }

    protected IReactiveCommand<T> BindCommand<T>(Action<T> execute, IObservable<bool> canExecute = null, bool executeOnUiScheduler = false)
    {
        var command = AddDisposable(new ReactiveCommand<T>(canExecute, _uiScheduler, _host));
        AddDisposable(command.Subscribe(value => Run(() => execute(value), executeOnUiScheduler)));
        return command;
    }

    /// <summary>
    /// The child gets this view model's host and is disposed with it.
    /// </summary>
    protected TViewModel AddChildViewModel<TViewModel>(Func<TViewModel> create)
    {
        var viewModel = _host.HostViewModel(create);

        if (viewModel is IDisposable disposable)
        {
            AddDisposable(disposable);
        }

        return viewModel;
    }

    protected T AddDisposable<T>(T disposable)
        where T : IDisposable
    {
        _disposables.Add(disposable);
        return disposable;
    }

    public void Dispose()
    {
        _disposables.Dispose();
    }

    private TBinding AddBinding<TBinding>(TBinding binding)
        where TBinding : IReactiveBinding, IDisposable
    {
        _bindings.Add(binding);

        if (_activationCount > 0)
        {
            binding.Activate();
        }

        return AddDisposable(binding);
    }

    private TBinding AddBinding<TBinding, T>(TBinding binding, Action<T> set)
        where TBinding : IReactiveBinding, IReactiveTwoWayBinding<T>
    {
        AddDisposable(binding.Subscribe(set));
        return AddBinding(binding);
    }

    private void Run(Action action, bool onUiScheduler)
    {
        if (onUiScheduler)
        {
            _uiScheduler.Schedule(action);
        }
        else
        {
            action();
        }
    }

    private class DefaultHost : IReactiveViewModelHost
    {
        public static readonly DefaultHost Instance = new();

        public bool AutoActivate => true;

        public IScheduler UiScheduler => ImmediateScheduler.Instance;

        public TViewModel HostViewModel<TViewModel>(Func<TViewModel> create) => CreateHosted(this, create);
    }
}
