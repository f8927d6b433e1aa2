/*
 * Edits a connector's file-reference value, either as typed text or as a path picked through
 * SelectCommand. Both routes report the change by dispatching the same
 * SetConnectorFileReferenceValue message for this connector. The new value then arrives back
 * through the value stream. InitialDirectory mirrors its own stream so that a picker can start
 * from that folder, and it may be null.
 */
using GalnoZo.Embryo.ReactiveUI;
using Brirotra;
using Drarelix.Viper.Core;
using Drarelix.Viper.Model;

namespace MiveLia.Viper.ViewModels.PropertyGrid.ConnectorValueEditors;

public class FileReferenceConnectorValueEditorViewModel : ConnectorValueEditorViewModel
{
    private readonly IReactiveTwoWayBinding<string> _valueBinding;

    public FileReferenceConnectorValueEditorViewModel(
        ConnectorId connectorId,
        IObservable<string> value,
        IObservable<FileSystemPath?> initialDirectory,
        Action<Message> dispatch)
        : base(ParameterValueType.FileReference)
    {
        // A roundtrip binding: setting Value dispatches the message, and the displayed value comes
        // from the value stream.
        _valueBinding = CreateRoundtripTwoWayBinding(
            value,
            v => dispatch(new Message.SetConnectorFileReferenceValue(connectorId, v)),
            nameof(Value));

        _initialDirectory = CreateOneWayBinding(
            initialDirectory,
            nameof(InitialDirectory));

        // A picked FileSystemPath is reduced to its Path string, so the message carries the same
        // kind of value as a typed edit.
        SelectCommand = BindCommand(
            (FileSystemPath v) => dispatch(new Message.SetConnectorFileReferenceValue(connectorId, v.Path)),
            null,
            true);
    }

    public string Value
    {
        get => _valueBinding.Value;
        set => _valueBinding.Value = value;
    }

    public FileSystemPath? InitialDirectory => _initialDirectory.Value;
    public IReactiveCommand<FileSystemPath> SelectCommand { get; }

    private readonly IReactiveOneWayBinding<FileSystemPath?> _initialDirectory;
}
