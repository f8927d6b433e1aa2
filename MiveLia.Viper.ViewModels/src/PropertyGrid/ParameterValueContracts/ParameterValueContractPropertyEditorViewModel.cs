/*
 * Base for the property-grid editors of an input node's parameter value contract. It holds the
 * value type and a read-only flag driven by a stream, and hides both from the grid. It answers
 * per-property read-only queries from that flag. Subclasses call BindOneOf to turn the contract's
 * option list into an editable collection whose add and remove commands dispatch messages for the
 * node.
 */
using System.Collections.Immutable;
using System.ComponentModel;
using System.Reactive.Linq;
using GalnoZo.Embryo.ReactiveUI;
using Drarelix.Viper.Core;
using Drarelix.Viper.Model;
using MiveLia.Modules.PropertiesTool.Api;

namespace MiveLia.Viper.ViewModels.PropertyGrid.ParameterValueContracts;

public class ParameterValueContractPropertyEditorViewModel : ReactiveViewModel, IDynamicPropertyStateProvider
{
    private readonly IReactiveOneWayBinding<bool> _isReadOnlyBinding;

    public ParameterValueContractPropertyEditorViewModel(ParameterValueType valueType, IObservable<bool> isReadOnly)
    {
        ValueType = valueType;
        _isReadOnlyBinding = CreateOneWayBinding(isReadOnly, nameof(IsReadOnly));
    }

    [Browsable(false)]
    public ParameterValueType ValueType { get; }

    [Browsable(false)]
    public bool IsReadOnly => _isReadOnlyBinding.Value;

    /// <summary>
    /// Returns true for every property while the editor is read-only and null otherwise, so it
    /// never returns false.
    /// </summary>
    public bool? GetPropertyReadOnly(IExtendedPropertyModel model, string propertyName)
    {
        if (IsReadOnly)
            return true;
        
        return null;
    }

    protected EditableReactiveCollection<ValueOptionPropertyEditorViewModel<T>> BindOneOf<T>(
        NodeId nodeId, IObservable<ValueOptions<T>?> options, string propertyName, IObservable<bool> canModify, Action<Message> dispatch)
    {
        // Options become a list of indices, for example three options give [0, 1, 2] and a null
        // set gives an empty list. Each index gets its own view model, which watches only the
        // option at that position.
        var collection = BindListAsViewModels(
            options.Select(x => x?.Options.Select((_, i) => i).ToImmutableList() ?? ImmutableList<int>.Empty),
            (int i) => new ValueOptionPropertyEditorViewModel<T>(nodeId, i, options.Select(x => x.Options[i]), dispatch),
            (_, _) => false // When backing collection changes properties are effectively set again
        );

        // Every change to the collection raises PropertyChanged under the caller's property name,
        // so listeners of that property see the list change.
        collection.CollectionChanged += (_, _) =>
            RaisePropertyChanged(new PropertyChangedEventArgs(propertyName));
        
        var addCommand = BindCommand(() =>
            dispatch(new Message.AddInputNodeValueContractOneOfOption(nodeId)), canModify);
        
        // Removal sends the option's Index, which is fixed when the view model is created for that
        // position.
        var removeCommand = BindCommand<ValueOptionPropertyEditorViewModel<T>>(vm =>
            dispatch(new Message.RemoveInputNodeValueContractOneOfOption(nodeId, vm.Index)), canModify);

        return new EditableReactiveCollection<ValueOptionPropertyEditorViewModel<T>>(
            collection,
            addCommand,
            removeCommand
        );
    }
}
