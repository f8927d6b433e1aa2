/*
 * Exercises the binding helpers of ReactiveViewModel through a small view model whose three
 * properties read one model observable and write through one callback. The tests push model values
 * through a Subject, record values sent back in _sent and raised property names in _changed. They
 * check one-way display, two-way round trips, and validation that keeps an invalid value from
 * being sent.
 */
using System.Collections;
using System.ComponentModel;
using System.Reactive.Subjects;
using GalnoZo.Embryo.ReactiveUI;

namespace Embryo.Tests;

public class BindingTests
{
    /// <summary>
    /// Forwards the base class's HasErrors, ErrorsChanged and GetErrors through explicit
    /// INotifyDataErrorInfo members, so the tests can reach the errors both through the interface
    /// and through the base members.
    /// </summary>
    private class PersonViewModel : ReactiveViewModel, INotifyDataErrorInfo
    {
        private readonly IReactiveOneWayBinding<string> _title;
        private readonly IReactiveTwoWayBinding<string> _name;
        private readonly IReactiveTwoWayBinding<string> _code;

        public PersonViewModel(IObservable<string> model, Action<string> set)
        {
            // Each binding is given its property name, so its change notifications carry that
            // name. All three bindings subscribe to the same model, so a single OnNext updates
            // Title, Name and Code.
            _title = CreateOneWayBinding(model, nameof(Title));
            _name = CreateTwoWayBinding(model, set, nameof(Name));
            _code = CreateValidatedTwoWayBinding(
                model,
                v => string.IsNullOrEmpty(v) ? new[] { "required" } : Array.Empty<string>(),
                set,
                nameof(Code));
        }

        public string Title => _title.Value;

        public string Name { get => _name.Value; set => _name.Value = value; }

        public string Code { get => _code.Value; set => _code.Value = value; }

        bool INotifyDataErrorInfo.HasErrors => HasErrors;

        event EventHandler<DataErrorsChangedEventArgs> INotifyDataErrorInfo.ErrorsChanged
        {
            add => ErrorsChanged += value;
            remove => ErrorsChanged -= value;
        }

        IEnumerable INotifyDataErrorInfo.GetErrors(string propertyName) => GetErrors(propertyName);
    }

    private readonly Subject<string> _model = new();
    private readonly List<string> _sent = new();
    private readonly List<string> _changed = new();
    private readonly PersonViewModel _viewModel;

    public BindingTests()
    {
        _viewModel = new PersonViewModel(_model, _sent.Add);
        _viewModel.PropertyChanged += (_, e) => _changed.Add(e.PropertyName);
    }

    [Fact]
    public void OneWay_ShowsEachNewModelValue()
    {
        _model.OnNext("a");
        // The repeated "a" must not raise a second Title notification.
        _model.OnNext("a");

        Assert.Equal("a", _viewModel.Title);
        Assert.Equal(1, _changed.Count(p => p == nameof(PersonViewModel.Title)));
    }

    [Fact]
    public void TwoWay_SendsViewValues_AndShowsModelValues()
    {
        _viewModel.Name = "typed";
        // The view value goes out through the callback at once and reads back before the model
        // sends anything.
        Assert.Equal(new[] { "typed" }, _sent);
        Assert.Equal("typed", _viewModel.Name);

        _model.OnNext("from model");
        Assert.Equal("from model", _viewModel.Name);
    }

    [Fact]
    public void Validated_ShowsAnErrorAndSendsNothing_ThenClearsItOnAValidValue()
    {
        var errorsChanged = 0;
        ((INotifyDataErrorInfo)_viewModel).ErrorsChanged += (_, _) => errorsChanged++;

        // Empty text fails validation, so the value is held back from the callback and an error is
        // recorded for Code.
        _viewModel.Code = "";
        Assert.True(_viewModel.HasErrors);
        Assert.Equal(new[] { "required" }, _viewModel.GetErrors(nameof(PersonViewModel.Code)).Cast<string>());
        Assert.Empty(_sent);

        _viewModel.Code = "x";
        Assert.False(_viewModel.HasErrors);
        Assert.Equal(new[] { "x" }, _sent);
        // ErrorsChanged fires once when the error appears and once when the valid value clears it.
        Assert.Equal(2, errorsChanged);
    }
}
