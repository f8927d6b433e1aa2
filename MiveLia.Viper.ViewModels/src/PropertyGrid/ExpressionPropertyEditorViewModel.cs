/*
 * Edits the text of one expression node. The shown text follows the text stream, and a value set
 * through Text is sent as a SetExpressionNodeExpressionText message for nodeId. IsReadOnly mirrors
 * the read-only stream.
 */
using System;
using GalnoZo.Embryo.ReactiveUI;
using Drarelix.Viper.Core;
using Drarelix.Viper.Model;

namespace MiveLia.Viper.ViewModels.PropertyGrid;

public class ExpressionPropertyEditorViewModel : ReactiveViewModel
{
    private readonly IReactiveOneWayBinding<Boolean> _isReadOnly;
    private readonly IReactiveTwoWayBinding<String?> _text;

    public ExpressionPropertyEditorViewModel(
        NodeId nodeId,
        IObservable<String?> text,
        IObservable<Boolean> isReadOnly,
        Action<Message> dispatch)
    {
        _isReadOnly = CreateOneWayBinding(isReadOnly);

        _text = CreateTwoWayBinding(
            text,
            v => dispatch(new Message.SetExpressionNodeExpressionText(nodeId, v)));
    }

    public Boolean IsReadOnly => _isReadOnly.Value;

    public String? Text
    {
        get => _text.Value;
        set => _text.Value = value;
    }
}
