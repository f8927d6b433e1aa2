/*
 * Two-way binding that combines a value stream with validation. Values from the stream are stored
 * at once, and PropertyChanged is raised on the view model through the UI scheduler. Values
 * written to Value are checked against the latest context, always stored, and pushed to
 * subscribers only when there are no errors. Errors are recomputed on every write and every
 * context change, and a changed list raises ErrorsChanged on the UI scheduler. The view model is
 * held weakly, so notifications stop once it is collected.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reactive.Concurrency;
using System.Reactive.Subjects;
using System.Reactive.Linq;

namespace GalnoZo.Embryo.ReactiveUI.Internal;

internal class ValidatedReactiveTwoWayBinding<T, TContext> : IReactiveTwoWayBinding<T>, IValidatedReactiveBinding
{
    private readonly PropertyChangedEventArgs _propertyChangedEventArgs;
    private readonly DataErrorsChangedEventArgs _dataErrorsChangedEventArgs;
    private readonly IObservable<T> _value;
    private readonly IObservable<TContext> _context;
    private readonly WeakReference<IReactiveViewModel> _viewModel;
    private readonly Func<TContext, T, IEnumerable<string>> _getErrors;
    private readonly bool _raiseLatestValueOnSubscribe;
    private readonly IScheduler _uiScheduler;
    private readonly Subject<T> _source;
    private IDisposable _valueSubscription;
    private T _currentValue;
    private IDisposable _contextSubscription;
    private TContext _currentContext;
    private List<string> _errors;
    private bool _isDisposed;
    private int _activations;

    public ValidatedReactiveTwoWayBinding(
        IObservable<T> value,
        IReactiveViewModel viewModel,
        IObservable<TContext> context,
        Func<TContext, T, IEnumerable<string>> getErrors,
        string propertyName,
        bool raiseLatestValueOnSubscribe,
        IScheduler uiScheduler,
        IReactiveViewModelHost host)
    {
        // A null view model, or one that does not implement INotifyDataErrorInfo, is rejected here
        // with ArgumentNullException.
        if (viewModel is not INotifyDataErrorInfo)
        {
            throw new ArgumentNullException(
                nameof(viewModel),
                "In order to enable validation you must explicitly implement " + nameof(INotifyDataErrorInfo) +
                " in your view model.");
        }

        // Held weakly so the binding does not keep the view model alive. Both Raise methods do
        // nothing once it is gone.
        _viewModel = new WeakReference<IReactiveViewModel>(viewModel);
        _propertyChangedEventArgs = new PropertyChangedEventArgs(propertyName);
        _dataErrorsChangedEventArgs = new DataErrorsChangedEventArgs(propertyName);
        _value = value;
        _context = context;
        _getErrors = getErrors;
        _raiseLatestValueOnSubscribe = raiseLatestValueOnSubscribe;
        _uiScheduler = uiScheduler;
        // Carries only values written through Value that pass validation. Values from _value are
        // never forwarded to it.
        _source = new Subject<T>();
        _currentValue = default;
        _currentContext = default;
        _errors = new List<string>();

        // Activate already raises the count to 1, and this adds another, leaving 2. A single
        // Deactivate therefore keeps the subscriptions open.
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
            // Do stores each distinct value on the stream's own thread, before the hop to the UI
            // scheduler. Value therefore shows it before PropertyChanged arrives. These values
            // bypass _getErrors.
            _valueSubscription = _value
                .DistinctUntilChanged(StateComparer<T>.Instance)
                .Do(SetValueInternal)
                .ObserveOn(_uiScheduler)
                .Subscribe(_ =>
                {
                    RaisePropertyChanged();
                });

            if (_context != null)
            {
                // The context is not moved to the UI scheduler. SetCurrentContext runs where the
                // context emits, and only ErrorsChanged is scheduled.
                _contextSubscription = _context
                    .DistinctUntilChanged(StateComparer<TContext>.Instance)
                    .Subscribe(SetCurrentContext);
            }
        }

        _activations++;
    }

    public void Deactivate()
    {
        // After Dispose, calls are ignored and the count no longer changes.
        if (!_isDisposed)
        {
            _activations--;

            // The subscriptions close only when the count returns to exactly 0.
            if (_activations == 0)
            {
                if (_context != null)
                {
                    _contextSubscription?.Dispose();
                    _contextSubscription = null;
                }

                _valueSubscription?.Dispose();
                _valueSubscription = null;
            }
        }
    }

    public IReadOnlyCollection<string> Errors => _errors;

    public T Value
    {
        get => _currentValue;
        set => SetValue(value);
    }

    /// <summary>
    /// When enabled, the observer first gets the stored value synchronously, which is default(T)
    /// before any value has arrived, and then only values written later through Value.
    /// </summary>
    public IDisposable Subscribe(IObserver<T> observer)
    {
        if (_raiseLatestValueOnSubscribe)
        {
            observer.OnNext(_currentValue);
        }

        return _source.Subscribe(observer);
    }

    public void Dispose()
    {
        if (!_isDisposed)
        {
            // Subscribers are completed before the subject is disposed. Both subscriptions end
            // regardless of the activation count.
            _source.OnCompleted();
            _source.Dispose();
            _contextSubscription?.Dispose();
            _valueSubscription?.Dispose();
            _isDisposed = true;
        }
    }

    private void SetValue(T value)
    {
        if (_isDisposed)
        {
            return;
        }

        // Validation uses the context as last stored, which is default until the context stream
        // emits.
        var errors = _getErrors(_currentContext, value).ToList();

        // SequenceEqual is order-sensitive, so ["a", "b"] replacing ["b", "a"] counts as a change
        // and raises ErrorsChanged.
        if (!_errors.SequenceEqual(errors))
        {
            _errors = errors;

            // _errors is replaced at once, and the notification follows later on the UI scheduler.
            _uiScheduler.Schedule(RaiseErrorsChanged);
        }

        // The value is stored even when invalid, so Value returns it while subscribers keep the
        // last valid one.
        SetValueInternal(value);

        if (_errors.Count == 0)
        {
            _source.OnNext(value);
        }
    }

    private void SetValueInternal(T value)
    {
        _currentValue = value;
    }

    private void SetCurrentContext(TContext context)
    {
        _currentContext = context;

        // Revalidates the stored value against the new context. Nothing is pushed to subscribers,
        // even if the value has just become valid.
        var errors = _getErrors(_currentContext, _currentValue).ToList();

        if (!_errors.SequenceEqual(errors))
        {
            _errors = errors;

            _uiScheduler.Schedule(RaiseErrorsChanged);
        }
    }

    private void RaisePropertyChanged()
    {
        if (_viewModel.TryGetTarget(out var vm))
        {
            vm.RaisePropertyChanged(_propertyChangedEventArgs);
        }
    }

    private void RaiseErrorsChanged()
    {
        if (_viewModel.TryGetTarget(out var vm))
        {
            vm.RaiseErrorsChanged(_dataErrorsChangedEventArgs);
        }
    }
}
