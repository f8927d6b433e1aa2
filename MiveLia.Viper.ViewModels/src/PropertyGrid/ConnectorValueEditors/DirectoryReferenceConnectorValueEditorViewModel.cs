/*
 * Edits a connector's directory reference as a string path. Typed edits and picker selections both
 * end in the same SetConnectorDirectoryReferenceValue message for this connector. Value uses a
 * roundtrip two-way binding, while SelectCommand takes a FileSystemPath and sends its Path.
 * InitialDirectory is read-only, mirrors its own stream and may be null.
 */
using GalnoZo.Embryo.Core;
using GalnoZo.Embryo.ReactiveUI;
using Brirotra;
using Drarelix.Viper.Core;
using Drarelix.Viper.Model;

namespace MiveLia.Viper.ViewModels.PropertyGrid.ConnectorValueEditors;

public class DirectoryReferenceConnectorValueEditorViewModel : ConnectorValueEditorViewModel
{
    private readonly IReactiveTwoWayBinding<string> _valueBinding;
    private readonly IReactiveOneWayBinding<FileSystemPath?> _initialDirectoryBinding;

    public DirectoryReferenceConnectorValueEditorViewModel(ConnectorId connectorId, IObservable<string> value, IObservable<FileSystemPath?> initialDirectory, Action<Message> dispatch) 
        : base(ParameterValueType.DirectoryReference)
    {
        _valueBinding = CreateRoundtripTwoWayBinding(
            value,
            v => dispatch(new Message.SetConnectorDirectoryReferenceValue(connectorId, v)),
            nameof(Value)
        );

        _initialDirectoryBinding = CreateOneWayBinding(initialDirectory, nameof(InitialDirectory));
        // The second argument is null. The handler unwraps the selected FileSystemPath to its Path
        // string, so it sends the same kind of value that Value dispatches.
        SelectCommand = BindCommand<FileSystemPath>(v => dispatch(new Message.SetConnectorDirectoryReferenceValue(connectorId, v.Path)), null);
    }

    public string Value
    {
        get => _valueBinding.Value;
        set => _valueBinding.Value = value;
    }

    public FileSystemPath? InitialDirectory => _initialDirectoryBinding.Value;
    public IReactiveCommand<FileSystemPath> SelectCommand { get; }
}
