/*
 * Edits one test of an assert node. The expression text and error message are read from the test
 * stream. Each write is dispatched as a message carrying the node id and this editor's integer
 * test id, so the model stores the change, not this class.
 */
using GalnoZo.Embryo.ReactiveUI;
using Drarelix.Viper.Core;
using Drarelix.Viper.Model;
using System;
using System.Reactive.Linq;

namespace MiveLia.Viper.ViewModels.PropertyGrid;

public class AssertTestPropertyEditorViewModel : ReactiveViewModel
{
    public AssertTestPropertyEditorViewModel(int id, NodeId nodeId, IObservable<AssertTest> test, IObservable<bool> isReadOnly, Action<Message> dispatch)
        : base(null)
    {
        // Id stays fixed after construction; the assert node grid compares it with test ids to
        // match this editor to its test.
        Id = id;
        _isReadOnly = CreateOneWayBinding(isReadOnly, nameof(IsReadOnly));
        _expressionText = CreateTwoWayBinding(test.Select(t => t.ExpressionText), v => dispatch(new Message.SetAssertNodeExpressionText(nodeId, id, v)), nameof(ExpressionText));
        _errorMessage = CreateTwoWayBinding(test.Select(t => t.ErrorMessage), v => dispatch(new Message.SetAssertNodeErrorMessage(nodeId, id, v)), nameof(ErrorMessage));
    }

    public int Id { get; }

    public bool IsReadOnly => _isReadOnly.Value;

    public string ExpressionText { get => _expressionText.Value; set => _expressionText.Value = value; }

    public string ErrorMessage { get => _errorMessage.Value; set => _errorMessage.Value = value; }

    readonly IReactiveOneWayBinding<bool> _isReadOnly;
    readonly IReactiveTwoWayBinding<string> _expressionText;
    readonly IReactiveTwoWayBinding<string> _errorMessage;
}
