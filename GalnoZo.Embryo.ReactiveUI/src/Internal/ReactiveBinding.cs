using System;
using System.ComponentModel;
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using System.Reactive.Subjects;

namespace GalnoZo.Embryo.ReactiveUI.Internal;

/// <summary>
/// One-way and two-way binding. Values from the model stream are stored at once and announced on
/// the UI scheduler; values set by the view go to subscribers. A two-way binding keeps showing what
/// the view set; a roundtrip binding keeps showing the model's value and re-announces it after each
/// set, so the view shows only what comes back from the model.
/// </summary>
internal class ReactiveBinding<T> : IReactiveOneWayBinding<T>, IReactiveTwoWayBinding<T>, IReactiveBinding
{
    private readonly PropertyChangedEventArgs _propertyChangedEventArgs;
    private readonly IObservable<T> _value;
    private readonly WeakReference<IReactiveViewModel> _viewModel;
    private readonly bool _roundtrip;
    private readonly IScheduler _uiScheduler;
    private readonly Subject<T> _source;
    private IDisposable _valueSubscription;
    private T _currentValue;
    private bool _isDisposed;
    private int _activations;

    public ReactiveBinding(
        IObservable<T> value,
        IReactiveViewModel viewModel,
        string propertyName,
        bool roundtrip,
        IScheduler uiScheduler,
        IReactiveViewModelHost host)
    {
        _viewModel = new WeakReference<IReactiveViewModel>(viewModel);
        _propertyChangedEventArgs = new PropertyChangedEventArgs(propertyName);
        _value = value;
        _roundtrip = roundtrip;
        _uiScheduler = uiScheduler;
        _source = new Subject<T>();

        if (host.AutoActivate)
        {
            Activate();
            _activations++;
        }
    }

    public void Activate()
    {
        if (_activations == 0)
        {
            _valueSubscription = _value
                .DistinctUntilChanged(StateComparer<T>.Instance)
                .Do(v => _currentValue = v)
                .ObserveOn(_uiScheduler)
                .Subscribe(_ => RaisePropertyChanged());
        }

        _activations++;
    }

    public void Deactivate()
    {
        if (!_isDisposed && --_activations == 0)
        {
            _valueSubscription?.Dispose();
            _valueSubscription = null;
        }
    }

    public T Value
    {
        get => _currentValue;
        set
        {
            if (_isDisposed)
            {
                return;
            }

            if (_roundtrip)
            {
                _source.OnNext(value);
                _uiScheduler.Schedule(RaisePropertyChanged);
            }
            else
            {
                _currentValue = value;
                _source.OnNext(value);
            }
        }
    }

    public IDisposable Subscribe(IObserver<T> observer)
    {
        return _source.Subscribe(observer);
    }

    public void Dispose()
    {
        if (!_isDisposed)
        {
            _source.OnCompleted();
            _source.Dispose();
            _valueSubscription?.Dispose();
            _isDisposed = true;
        }
    }

    private void RaisePropertyChanged()
    {
        if (_viewModel.TryGetTarget(out var vm))
        {
            vm.RaisePropertyChanged(_propertyChangedEventArgs);
        }
    }
}
