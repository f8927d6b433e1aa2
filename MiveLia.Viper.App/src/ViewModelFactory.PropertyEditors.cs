/*
 * Builds property-grid and shell view models by turning the app state stream `_state`, or a
 * per-node `NodeContext` stream, into narrower observables with `Select` chains. The resulting
 * view models are handed the shared `_dispatch` delegate. The input and editable-output connector
 * editors get a factory lambda that picks a typed value editor from the parameter's value type.
 * Output parameters reach those same typed editors by being rewrapped as a synthesized
 * `InputParameter`. Nothing here subscribes: each chain runs only when the view model subscribes
 * to it.
 */
using System.IO;
using Brirotra;
using MiveLia.Viper.ViewModels.PropertyGrid;
using MiveLia.Viper.ViewModels.PropertyGrid.ConnectorValueEditors;
using MiveLia.Viper.ViewModels.Shell;

using Drarelix.Viper.Model;
using Drarelix.Viper.Model.Extensions;
using Drarelix.Viper.Model.HardwareDevices.Cameras;
using Drarelix.Viper.Core;

using GalnoZo.Embryo.Entities;
using GalnoZo.Embryo.ReactiveUI;
using GalnoZo.Embryo.Core;

using System.Collections.Immutable;
using System.Reactive.Linq;

namespace MiveLia.Viper.App;

public partial class ViewModelFactory
{
    #region Shared Property Editors 

    private InputConnectorPropertyEditorViewModel CreateInputConnectorPropertyEditorViewModel(
       IObservable<NodeContext> nodeContext,
       NodeId nodeId,
       ParameterId parameterId)
    {
        // The same `connectorId` goes both to the property editor and, through the factory lambda,
        // to every value editor created for this parameter.
        var connectorId = new ConnectorId(nodeId, parameterId);

        var isReadOnly = nodeContext
            .Select(c => c.IsReadOnly);

        // This is recomputed for every context emission and is true only while `parameterId` is
        // among the context's connected input ids. No distinct filter is applied, so equal values
        // can repeat.
        var isConnected = nodeContext
            .Select(c => c.ConnectedInputParameterIds.Contains(parameterId));

        // Editor is defined for an input parameter i.e. standard parameter definition
        var inputParameter = nodeContext.SelectNotNullDistinct(c => c.FindInput(parameterId));
        // This is true while the context's override entities contain `parameterId`. It emits on
        // every context emission, unlike `inputParameter`, which drops nulls and repeats.
        var standardValueOverride = nodeContext.Select(c => c.ParameterValueOverrides.Entities.ContainsKey(parameterId));

        // nodeContext is passed down to have access to contract information at any moment
        //  an instance of the editor is kept alive for each parameter as long as the corresponding node is in view
        //  including while new/old input parameters are added/removed and parameter contract is modified.
        return new InputConnectorPropertyEditorViewModel(
            connectorId,
            isReadOnly,
            isConnected,
            inputParameter,
            standardValueOverride,
            inputParameter => CreateConnectorValueEditorViewModel(inputParameter, nodeContext, connectorId),
            _dispatch);
    }

    /// <summary>
    /// This mirrors the input editor, but connection state comes from `ConnectedOutputParameterIds`
    /// and the parameter from `FindOutput`. Its factory lambda takes an `OutputParameter`, so it
    /// resolves to the output overload of `CreateConnectorValueEditorViewModel`.
    /// </summary>
    private EditableOutputConnectorPropertyEditorViewModel CreateEditableOutputConnectorPropertyEditorViewModel(
        IObservable<NodeContext> nodeContext,
        NodeId nodeId,
        ParameterId parameterId)
    {
        var connectorId = new ConnectorId(nodeId, parameterId);

        var isReadOnly = nodeContext
            .Select(c => c.IsReadOnly);
        var isConnected = nodeContext
            .Select(c => c.ConnectedOutputParameterIds.Contains(parameterId));

        // Editor is defined for an output parameter that has one or more value overrides
        //  The editor is shown when there is a compatible connection
        //  An editor created for an output parameter must not go away when the override is temporarily removed
        var outputParameter = nodeContext.SelectNotNullDistinct(c => c.FindOutput(parameterId));
        var standardValueOverride = nodeContext.Select(c => c.ParameterValueOverrides.Entities.ContainsKey(parameterId));

        return new EditableOutputConnectorPropertyEditorViewModel(
            connectorId,
            isReadOnly,
            isConnected,
            outputParameter,
            standardValueOverride,
            outputParameter => CreateConnectorValueEditorViewModel(outputParameter, nodeContext, connectorId),
            _dispatch);
    }

    /// <summary>
    /// Unlike the two editors above, this gets no override stream, no value editor factory and no
    /// `_dispatch`, so it can only display the output parameter and its connection state.
    /// </summary>
    private OutputConnectorPropertyEditorViewModel CreateOutputConnectorPropertyEditorViewModel(
        IObservable<NodeContext> nodeContext,
        NodeId nodeId,
        ParameterId parameterId)
    {
        var connectorId = new ConnectorId(nodeId, parameterId);

        var isReadOnly = nodeContext
            .Select(c => c.IsReadOnly);
        var isConnected = nodeContext
            .Select(c => c.ConnectedOutputParameterIds.Contains(parameterId));

        // Editor is defined for an output parameter that has no value override
        //  Never edit output values other than override
        //  An editor created for an output parameter must not go away when the override is temporarily removed
        var outputParameter = nodeContext.SelectNotNullDistinct(c => c.FindOutput(parameterId));

        return new OutputConnectorPropertyEditorViewModel(
            connectorId,
            isReadOnly,
            isConnected,
            outputParameter);
    }

    /// <summary>
    /// Value types without a case here fall to `EmptyConnectorValueEditorViewModel`, which only
    /// receives the type. Each typed branch passes the same `inputParameter`, so value and contract
    /// lookups are keyed by it.
    /// </summary>
    private ConnectorValueEditorViewModel CreateConnectorValueEditorViewModel(
        InputParameter inputParameter, 
        IObservable<NodeContext> nodeContext,
        ConnectorId connectorId)
        => inputParameter.ValueType switch
        {
            ParameterValueType.Integer 
                => CreateIntegerConnectorValueEditorViewModel(nodeContext, connectorId, inputParameter),

            ParameterValueType.Real 
                => CreateRealConnectorValueEditorViewModel(nodeContext, connectorId, inputParameter),

            ParameterValueType.Boolean => CreateBooleanConnectorValueEditorViewModel(nodeContext, connectorId, inputParameter),
            ParameterValueType.Shape => CreateShapeConnectorValueEditorViewModel(nodeContext, connectorId, inputParameter),
            ParameterValueType.String => CreateStringConnectorValueEditorViewModel(nodeContext, connectorId, inputParameter),
            ParameterValueType.FileReference => CreateFileReferenceConnectorValueEditorViewModel(nodeContext, connectorId, inputParameter),
            ParameterValueType.DirectoryReference => CreateDirectoryReferenceConnectorValueEditorViewModel(nodeContext, connectorId, inputParameter),
            ParameterValueType.Regularizer => CreateRegularizerConnectorValueEditorViewModel(nodeContext, connectorId, inputParameter),
            _ => new EmptyConnectorValueEditorViewModel(inputParameter.ValueType),
        };

    private ConnectorValueEditorViewModel CreateConnectorValueEditorViewModel(
        OutputParameter outputParameter, 
        IObservable<NodeContext> nodeContext,
        ConnectorId connectorId)
    {
        // The contract is rebuilt only from the output's `ValueType`. The name comes from
        // `Id.Name`, along with the display name and description, so the output's value type alone
        // selects the editor branch.
        var inputParameterContract = ParameterValueContract.FromValueType(outputParameter.ValueType);
        var inputParameter = InputParameter.Create(inputParameterContract, outputParameter.Id.Name, outputParameter.DisplayName, outputParameter.Description);

        // Reuse the InputParameter connector value editors by faking an input parameter
        return CreateConnectorValueEditorViewModel(inputParameter, nodeContext, connectorId);
    }

    /// <summary>
    /// `fetchOptions` yields null whenever `GetContract` returns null for this parameter, because
    /// of the `?.`. The editor therefore receives null options rather than an error.
    /// </summary>
    private IntegerConnectorValueEditorViewModel CreateIntegerConnectorValueEditorViewModel(
        IObservable<NodeContext> nodeContext,
        ConnectorId connectorId, 
        InputParameter inputParameter)
    {
        var fetchValue = nodeContext.Select(c => c.GetConnectorValue<int>(inputParameter));
        var fetchOptions = nodeContext.Select(c => c.GetContract<ParameterValueContract.Integer>(inputParameter)?.Options);

        return new IntegerConnectorValueEditorViewModel(connectorId,
            fetchValue,
            fetchOptions,
            _dispatch);
    }

    private RealConnectorValueEditorViewModel CreateRealConnectorValueEditorViewModel(
        IObservable<NodeContext> nodeContext,
        ConnectorId connectorId,
        InputParameter inputParameter)
    {
        var fetchValue = nodeContext.Select(c => c.GetConnectorValue<double>(inputParameter));
        var fetchOptions = nodeContext.Select(c => c.GetContract<ParameterValueContract.Real>(inputParameter)?.Options);

        return new RealConnectorValueEditorViewModel(connectorId,
            fetchValue,
            fetchOptions,
            _dispatch);
    }

    /// <summary>
    /// Boolean is one of the two typed editors built without an options stream; Regularizer is the
    /// other.
    /// </summary>
    private BooleanConnectorValueEditorViewModel CreateBooleanConnectorValueEditorViewModel(
        IObservable<NodeContext> nodeContext,
        ConnectorId connectorId,
        InputParameter inputParameter)
    {
        var fetchValue = nodeContext.Select(c => c.GetConnectorValue<bool>(inputParameter));

        return new BooleanConnectorValueEditorViewModel(connectorId,
            fetchValue,
            _dispatch);
    }

    private ShapeConnectorValueEditorViewModel CreateShapeConnectorValueEditorViewModel(
        IObservable<NodeContext> nodeContext,
        ConnectorId connectorId,
        InputParameter inputParameter)
    {
        // `Shape` here is the model type read as the connector value, while
        // `ParameterValueContract.Shape` on the next line is the contract type whose options are
        // fetched.
        var fetchValue = nodeContext.Select(c => c.GetConnectorValue<Shape>(inputParameter));
        var fetchOptions = nodeContext.Select(c => c.GetContract<ParameterValueContract.Shape>(inputParameter)?.Options);

        return new ShapeConnectorValueEditorViewModel(connectorId,
            fetchValue,
            fetchOptions,
            _dispatch);
    }
    private StringConnectorValueEditorViewModel CreateStringConnectorValueEditorViewModel(
        IObservable<NodeContext> nodeContext,
        ConnectorId connectorId,
        InputParameter inputParameter)
    {
        // String values and options follow the same pattern as Integer and Real, with the contract
        // cast to `ParameterValueContract.String`.
        var fetchValue = nodeContext.Select(c => c.GetConnectorValue<string>(inputParameter));
        var fetchOptions = nodeContext.Select(c => c.GetContract<ParameterValueContract.String>(inputParameter)?.Options);

        return new StringConnectorValueEditorViewModel(connectorId,
            fetchValue,
            fetchOptions,
            _dispatch);
    }

    /// <summary>
    /// The stored value is read as a string. The initial browse directory is recomputed from each
    /// context through `GetInitialDirectoryPath`, so it follows changes to both the value and the
    /// unit file location.
    /// </summary>
    private FileReferenceConnectorValueEditorViewModel CreateFileReferenceConnectorValueEditorViewModel(
            IObservable<NodeContext> nodeContext,
            ConnectorId connectorId,
            InputParameter inputParameter)
    {
        var fetchValue = nodeContext.Select(c => c.GetConnectorValue<string>(inputParameter));
        var fetchInitialDirectoryPath = nodeContext.Select(c => GetInitialDirectoryPath(c, inputParameter));

        return new FileReferenceConnectorValueEditorViewModel(connectorId,
            fetchValue,
            fetchInitialDirectoryPath,
            _dispatch);
    }

    /// <summary>
    /// This shares the initial-directory logic with the file reference editor, so the same rooted
    /// and relative rules apply to directory values.
    /// </summary>
    private DirectoryReferenceConnectorValueEditorViewModel CreateDirectoryReferenceConnectorValueEditorViewModel(
            IObservable<NodeContext> nodeContext,
            ConnectorId connectorId,
            InputParameter inputParameter)
    {
        var fetchValue = nodeContext.Select(c => c.GetConnectorValue<string>(inputParameter));
        var fetchInitialDirectoryPath = nodeContext.Select(c => GetInitialDirectoryPath(c, inputParameter));

        return new DirectoryReferenceConnectorValueEditorViewModel(connectorId,
            fetchValue,
            fetchInitialDirectoryPath,
            _dispatch);
    }

    // If file path is not set: Unit File's parent directory
    private FileSystemPath? GetInitialDirectoryPath(NodeContext nodeContext, InputParameter inputParameter)
    {
        // Outcomes: a rooted value is returned unchanged. If the unit file has no parent path, the
        // result is null. A null or blank value yields the unit file's parent directory. Any other
        // relative value is combined with that parent, and the directory part of the result is
        // returned. For example, with parent `C:\proj` and value `images\a.png`, the combined path
        // is `C:\proj\images\a.png`, which gives `C:\proj\images`, assuming `CombineWith` joins
        // the two. A null value is not rooted, so it reaches the blank check.
        var currentPath = nodeContext.GetConnectorValue<string>(inputParameter);

        // If the value is an absolute path, return that as initial dir for the file browser
        if (Path.IsPathRooted(currentPath))
            return new FileSystemPath(currentPath);

        // Else: get file path and construct file system path object only if value is set
        var ret = nodeContext.State.UnitFilePath?.ParentPath is FileSystemPath p ?
            // If the value contains relative directory navigation: Combine current paths and make sure we remove the final part of the path before returning the path
            !string.IsNullOrWhiteSpace(currentPath) ? new FileSystemPath(Path.GetDirectoryName(p.CombineWith(new FileSystemPath(currentPath)).Path)!) : p
            : null as FileSystemPath?;
        return ret;
    }

    /// <summary>
    /// `SelectNotNull` drops null regularizer values, so the editor keeps showing the last non-null
    /// value instead of receiving null.
    /// </summary>
    private RegularizerConnectorValueEditorViewModel CreateRegularizerConnectorValueEditorViewModel(
        IObservable<NodeContext> nodeContext,
        ConnectorId connectorId,
        InputParameter inputParameter)
    {
        var fetchValue = nodeContext.SelectNotNull(c => c.GetConnectorValue<Regularizer>(inputParameter));

        return new RegularizerConnectorValueEditorViewModel(connectorId,
            fetchValue,
            _dispatch);
    }

    #endregion Shared Parameter Editors

    private PropertyGridViewModel CreateImageCollectionPropertyGridViewModel(PropertyGridKey.ImageCollection imageCollectionKey)
    {
        // This emits the document's node only when the id resolves to a `ViperImageCollection`. A
        // missing or differently typed document maps to null, which `SelectNotNull` drops, so
        // subscribers keep the last node seen.
        var node = _state.SelectNotNull(s => s.Documents.TryGet(imageCollectionKey.DocumentId, out var document) &&
                        document is Document.ViperImageCollection viperImageCollection ? viperImageCollection.Node : null);

        // The camera editors are passed as factories, so they are built only when the grid invokes
        // them. The settings editor reuses the same `node` stream as the grid.
        return new ImageCollectionDocumentPropertyGridViewModel(
            imageCollectionKey,
            node,
            () => CreateCameraSelectionEditorViewModel(imageCollectionKey),
            () => CreateCameraSettingsEditorViewModel(imageCollectionKey, node),
            _dispatch);
    }

    /// <summary>
    /// The camera list is an immutable snapshot of all camera entities taken per state emission.
    /// Clearing the selection dispatches a null id, since `c?.Id` passes null through.
    /// </summary>
    private CameraSelectionEditorViewModel CreateCameraSelectionEditorViewModel(PropertyGridKey.ImageCollection imageCollectionKey)
        => new(
            _state.Select(s => s.Hardware.Cameras.Entities.Values.ToImmutableList()),
            _state.Select(s => s.GetImageCollectionDocumentSelectedCamera(imageCollectionKey.DocumentId)),
            c => _dispatch(new Message.SetImageCollectionNodeSelectedCamera(imageCollectionKey.DocumentId, c?.Id, UpdateParentDocument: true)),
            _dispatch);

    /// <summary>
    /// With no selected camera, the available settings fall back to an empty list. The currently
    /// selected settings are read from the node stream, not from `_state`.
    /// </summary>
    private CameraSettingsEditorViewModel CreateCameraSettingsEditorViewModel(
        PropertyGridKey.ImageCollection imageCollectionKey,
        IObservable<Drarelix.Viper.Model.Node.ImageCollection> node)
        => new(
            _state.Select(s => s.GetImageCollectionDocumentSelectedCamera(imageCollectionKey.DocumentId)?.AvailableSettings ?? ImmutableList<CameraSettings>.Empty),
            node.Select(n => n.SelectedCameraSettings),
            s => _dispatch(new Message.SetImageCollectionNodeSelectedCameraSettings(imageCollectionKey.DocumentId, s, UpdateParentDocument: true)));

    public ViperProjectShellViewModel CreateViperProjectShellViewModel(FileSystemPath projectDirectory)
    {
        // No disposal since the state observable is always present and nothing else is subscribed to these observables
        
        // Note: DistinctUntilChanged is present so the view model can optimize updating internal observable
        var project = _state.SelectDistinct(s => s.FindProjectInDirectory(projectDirectory));
        // `project` is null when no project is found in the directory, so `exists` is false and
        // `hasErrors` falls back to false through the `??`.
        var exists = project.Select(p => p is not null);
        var hasErrors = project.Select(p => p?.HasLoadErrors() ?? false);

        return new ViperProjectShellViewModel(
            projectDirectory,
            exists,
            hasErrors,
            _dispatch);
    }

    /// <summary>
    /// The library shell receives the project's `NodeLibrary`, not the project itself. Null
    /// libraries and unchanged ones are filtered out, so a missing project produces no emission
    /// rather than null.
    /// </summary>
    public ViperLibraryShellViewModel CreateViperLibraryShellViewModel(FileSystemPath projectFilePath)
    {
        var project = _state.SelectNotNullDistinct(s => s.FindProject(projectFilePath)?.NodeLibrary);

        return new ViperLibraryShellViewModel(
            projectFilePath,
            project,
            _dispatch);
    }
}
