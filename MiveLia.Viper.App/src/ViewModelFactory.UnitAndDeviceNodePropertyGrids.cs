/*
 * Builds the property-grid view models for several kinds of graph node, each from one
 * IObservable<NodeContext> stream. Every Create method derives smaller streams from that context
 * and hands them, with _dispatch, to a view-model constructor. These streams include the node cast
 * to its concrete kind and the read-only flag, and sometimes parameter id lists or a
 * minimum-read-only flag. Connector, camera-selection and camera-settings editors are not built
 * here up front: they are passed as delegates bound to the same nodeKey, so the grid creates them
 * when it needs them. Camera editors read the shared _state stream and change it only by
 * dispatching Message values.
 */
using System;
using System.Collections.Immutable;
using System.Linq;
using System.Reactive.Linq;
using MiveLia.Viper.ViewModels.Graph.Nodes;
using MiveLia.Viper.ViewModels.PropertyGrid;
using GalnoZo.Embryo.Core;
using Brirotra;
using Drarelix.Viper.Core;
using Drarelix.Viper.Model;
using Drarelix.Viper.Model.Extensions;
using Drarelix.Viper.Model.HardwareDevices.Cameras;

namespace MiveLia.Viper.App
{
    public partial class ViewModelFactory
    {
        /// <summary>
        /// Unit node grid: streams the Node.Unit, the read-only flag, display name, description and
        /// both parameter id lists, plus per-parameter factories for connector editors bound to
        /// this node's id.
        /// </summary>
        private UnitNodePropertyGridViewModel CreateUnitNodePropertyGridViewModel(IObservable<NodeContext> nodeContext,
            Func<NodeViewModel> createNodeViewModel, PropertyGridKey.Node nodeKey)
        {
            // The as-cast yields null for any node that is not a Node.Unit, and that possibly-null
            // result is what SelectNotNullDistinct receives.
            var unit = nodeContext.SelectNotNullDistinct(c => c.Node as Node.Unit);
            // A plain Select, so it emits on every context emission even when the flag has not
            // changed.
            var isReadOnly = nodeContext.Select(c => c.IsReadOnly);
            var unitDisplayName = nodeContext.SelectNotNull(c => c.UnitDisplayName);
            var unitDescription = nodeContext.SelectNotNull(c => c.UnitDescription);
            // Input ids come from the unit definition: a compound unit's input parameter nodes or
            // a function's declared inputs, so a Unit.Function emits function.InputParameters.Ids.
            // With no Unit on the context, the ids already connected on the node are used instead.
            // Any other Unit subtype throws ArgumentException inside the selector, which surfaces
            // through the observable rather than at this call.
            var inputParameterIds = nodeContext.SelectDistinct(c => c.Unit switch
            {
                Unit.Compound compound => compound.Nodes.InputParameters.Ids,
                Unit.Function function => function.InputParameters.Ids,

                // Embedded unit has no input parameters
                null => c.ConnectedInputParameterIds,
                _ => throw new ArgumentException()
            });
            // Mirrors the input case for outputs, with the same null fallback to the connected
            // output ids and the same throw for an unknown Unit subtype.
            var outputParameterIds = nodeContext.SelectDistinct(c => c.Unit switch
            {
                Unit.Compound compound => compound.Nodes.OutputParameters.Ids,
                Unit.Function function => function.OutputParameters.Ids,

                // Embedded unit has no output parameters
                null => c.ConnectedOutputParameterIds,
                _ => throw new ArgumentException()
            });
            // The two parameterId lambdas capture nodeContext and nodeKey.NodeId, so each
            // connector editor the grid creates later watches the same context as the grid itself.
            return new UnitNodePropertyGridViewModel(
                nodeKey,
                unit,
                isReadOnly,
                unitDisplayName,
                unitDescription,
                inputParameterIds,
                outputParameterIds,
                parameterId => CreateInputConnectorPropertyEditorViewModel(nodeContext, nodeKey.NodeId, parameterId),
                parameterId => CreateOutputConnectorPropertyEditorViewModel(nodeContext, nodeKey.NodeId, parameterId),
                createNodeViewModel,
                _dispatch);
        }


        /// <summary>
        /// Same shape as the unit grid, but passes only the Node.DotNet stream, the read-only flag
        /// and the two connector editor factories.
        /// </summary>
        private DotNetNodePropertyGridViewModel CreateDotNetNodePropertyGridViewModel(IObservable<NodeContext> nodeContext,
            Func<NodeViewModel> createNodeViewModel, PropertyGridKey.Node nodeKey)
        {
            var node = nodeContext.SelectNotNullDistinct(c => c.Node as Node.DotNet);
            var isReadOnly = nodeContext.Select(c => c.IsReadOnly);
            return new DotNetNodePropertyGridViewModel(
                nodeKey,
                node,
                isReadOnly,
                parameterId => CreateInputConnectorPropertyEditorViewModel(nodeContext, nodeKey.NodeId, parameterId),
                parameterId => CreateOutputConnectorPropertyEditorViewModel(nodeContext, nodeKey.NodeId, parameterId),
                createNodeViewModel,
                _dispatch);
        }


        private ParameterInputNodePropertyGridViewModel CreateParameterInputNodePropertyGridViewModel(IObservable<NodeContext> nodeContext,
            Func<NodeViewModel> createNodeViewModel,
            PropertyGridKey.Node nodeKey)
        {
            var node = nodeContext.SelectNotNullDistinct(c => c.Node as Node.ParameterInput);
            var isReadOnly = nodeContext.Select(c => c.IsReadOnly);
            // True only when the node is a ParameterInput with a non-null Output whose id appears
            // in ConnectedOutputParameterIds. A parameter input whose output id is in that list
            // yields true; one whose output id is absent, or whose Output is null, yields false.
            // Unlike the node stream this flag is not narrowed to the node kind, so any other node
            // gives false.
            var minimumIsReadOnly = nodeContext.Select(c =>
                c.Node is Node.ParameterInput { Output: { } parameterOutput} &&
                c.ConnectedOutputParameterIds.Contains(parameterOutput.Id));
            return new ParameterInputNodePropertyGridViewModel(
                nodeKey,
                node,
                isReadOnly,
                minimumIsReadOnly,
                createNodeViewModel,
                _dispatch);
        }


        private ParameterOutputNodePropertyGridViewModel CreateParameterOutputNodePropertyGridViewModel(IObservable<NodeContext> nodeContext,
            Func<NodeViewModel> createNodeViewModel,
            PropertyGridKey.Node nodeKey)
        {
            var node = nodeContext.SelectNotNullDistinct(c => c.Node as Node.ParameterOutput);
            var isReadOnly = nodeContext.Select(c => c.IsReadOnly);
            // Mirror of the parameter-input rule: true only when the node's Input is non-null and
            // its id is among ConnectedInputParameterIds.
            var minimumIsReadOnly = nodeContext.Select(c =>
                c.Node is Node.ParameterOutput { Input: { } parameterInput } &&
                c.ConnectedInputParameterIds.Contains(parameterInput.Id));
            return new ParameterOutputNodePropertyGridViewModel(
                nodeKey,
                node,
                isReadOnly,
                minimumIsReadOnly,
                createNodeViewModel,
                _dispatch);
        }


        /// <summary>
        /// The API input, API output and label list grids take only the typed node stream, the
        /// read-only flag, the node view-model factory and _dispatch.
        /// </summary>
        private ApiInputNodePropertyGridViewModel CreateApiInputNodePropertyGridViewModel(IObservable<NodeContext> nodeContext,
            Func<NodeViewModel> createNodeViewModel,
            PropertyGridKey.Node nodeKey)
        {
            var unit = nodeContext.SelectNotNullDistinct(c => c.Node as Node.ApiInput);
            var isReadOnly = nodeContext.Select(c => c.IsReadOnly);
            return new ApiInputNodePropertyGridViewModel(
                nodeKey,
                unit,
                isReadOnly,
                createNodeViewModel,
                _dispatch);
        }


        private ApiOutputNodePropertyGridViewModel CreateApiOutputNodePropertyGridViewModel(IObservable<NodeContext> nodeContext,
            Func<NodeViewModel> createNodeViewModel,
            PropertyGridKey.Node nodeKey)
        {
            var unit = nodeContext.SelectNotNullDistinct(c => c.Node as Node.ApiOutput);
            var isReadOnly = nodeContext.Select(c => c.IsReadOnly);
            return new ApiOutputNodePropertyGridViewModel(
                nodeKey,
                unit,
                isReadOnly,
                createNodeViewModel,
                _dispatch);
        }


        private LabelListNodePropertyGridViewModel CreateLabelListNodePropertyGridViewModel(IObservable<NodeContext> nodeContext,
            Func<NodeViewModel> createNodeViewModel,
            PropertyGridKey.Node nodeKey)
        {
            var unit = nodeContext.SelectNotNullDistinct(c => c.Node as Node.LabelList);
            var isReadOnly = nodeContext.Select(c => c.IsReadOnly);
            return new LabelListNodePropertyGridViewModel(
                nodeKey,
                unit,
                isReadOnly,
                createNodeViewModel,
                _dispatch);
        }


        /// <summary>
        /// Besides the node and read-only flag, this grid gets two editor factories; the settings
        /// factory captures this same typed node stream, from which the settings editor reads the
        /// current selection.
        /// </summary>
        private ImageCollectionNodePropertyGridViewModel CreateImageCollectionNodePropertyGridViewModel(IObservable<NodeContext> nodeContext,
            Func<NodeViewModel> createNodeViewModel,
            PropertyGridKey.Node nodeKey)
        {
            var node = nodeContext.SelectNotNullDistinct(c => c.Node as Node.ImageCollection);
            var isReadOnly = nodeContext.Select(c => c.IsReadOnly);
            return new ImageCollectionNodePropertyGridViewModel(
                nodeKey,
                node,
                isReadOnly,
                createNodeViewModel,
                () => CreateCameraSelectionEditorViewModel(nodeKey),
                () => CreateCameraSettingsEditorViewModel(nodeKey, node),
                _dispatch);
        }


        /// <summary>
        /// The camera list is every camera entity in hardware state, copied to an immutable list on
        /// each state emission. The current camera is looked up in state by document and node id,
        /// not taken from the node stream. Choosing a camera dispatches a message carrying c?.Id,
        /// so a null camera sends a null id.
        /// </summary>
        private CameraSelectionEditorViewModel CreateCameraSelectionEditorViewModel(PropertyGridKey.Node nodeKey) =>
            new(_state.Select(s => s.Hardware.Cameras.Entities.Values.ToImmutableList()),
                _state.Select(s => s.GetImageCollectionNodeSelectedCamera(nodeKey.DocumentId, nodeKey.NodeId)),
                c => _dispatch(new Message.SetCompoundUnitDocumentImageCollectionSelectedCamera(nodeKey.DocumentId,
                    nodeKey.NodeId, c?.Id, true)),
                _dispatch);


        /// <summary>
        /// Available settings come from the camera that state reports as selected for this node;
        /// with no selected camera, or null AvailableSettings, an empty collection is emitted
        /// instead of null. Current values come from the node's SelectedCameraSettings, and each
        /// edit dispatches a settings message for this document and node.
        /// </summary>
        private CameraSettingsEditorViewModel CreateCameraSettingsEditorViewModel(PropertyGridKey.Node nodeKey,
            IObservable<Node.ImageCollection> node) =>
            new(_state
                .Select(s => s.GetImageCollectionNodeSelectedCamera(nodeKey.DocumentId, nodeKey.NodeId)
                    ?.AvailableSettings ?? []),
                node.Select(n => n.SelectedCameraSettings),
                s => _dispatch(new Message.SetCompoundUnitDocumentImageCollectionCameraSettings(nodeKey.DocumentId,
                    nodeKey.NodeId, s, true)));


        /// <summary>
        /// The only grid here that also receives the raw nodeContext stream, alongside the typed
        /// Node.Device stream and the connector editor factories.
        /// </summary>
        private DeviceNodePropertyGridViewModel CreateDeviceNodePropertyGridViewModel(IObservable<NodeContext> nodeContext,
            Func<NodeViewModel> createNodeViewModel,
            PropertyGridKey.Node nodeKey)
        {
            var node = nodeContext.SelectNotNullDistinct(c => c.Node as Node.Device);
            var isReadOnly = nodeContext.Select(c => c.IsReadOnly);
            return new DeviceNodePropertyGridViewModel(
                nodeKey,
                nodeContext,
                node,
                isReadOnly,
                parameterId => CreateInputConnectorPropertyEditorViewModel(nodeContext, nodeKey.NodeId, parameterId),
                parameterId => CreateOutputConnectorPropertyEditorViewModel(nodeContext, nodeKey.NodeId, parameterId),
                createNodeViewModel,
                _dispatch);
        }


        /// <summary>
        /// Builds the editable-connector view model for one input parameter; parameterIds is passed
        /// through unchanged from the caller. The minimum-read-only flag is true while this
        /// parameter is among the connected input ids.
        /// </summary>
        private EditableConnectorPropertyEditorViewModel CreateEditableInputConnectorPropertyEditorViewModel(
            IObservable<NodeContext> nodeContext, NodeId nodeId,
            ParameterId parameterId, IObservable<IImmutableList<ParameterId>> parameterIds)
        {
            var input = nodeContext.SelectNotNullDistinct(c => c.FindInput(parameterId));
            // Without a DisplayName, the id name is shown through CapitalizeReplaceUnderscore,
            // whereas the output variant below shows the raw id name.
            var name = input.Select(p => p.DisplayName ?? p.Id.Name.CapitalizeReplaceUnderscore());
            var valueType = input.Select(p => p.ValueType);
            var isReadOnly = nodeContext.Select(c => c.IsReadOnly);
            var minimumIsReadOnly = nodeContext.Select(c => c.ConnectedInputParameterIds.Contains(parameterId));
            return
                new EditableConnectorPropertyEditorViewModel(parameterId, nodeId, name, parameterIds,  valueType,
                    isReadOnly, minimumIsReadOnly, _dispatch);
        }

        /// <summary>
        /// Output counterpart: finds the parameter with FindOutput and checks
        /// ConnectedOutputParameterIds for the minimum-read-only flag.
        /// </summary>
        private EditableConnectorPropertyEditorViewModel CreateEditableOutputConnectorPropertyEditorViewModel(
            IObservable<NodeContext> nodeContext, NodeId nodeId,
            ParameterId parameterId, IObservable<IImmutableList<ParameterId>> parameterIds)
        {
            var output = nodeContext.SelectNotNullDistinct(c => c.FindOutput(parameterId));
            var name = output.Select(p => p.DisplayName ?? p.Id.Name);
            var valueType = output.Select(p => p.ValueType);
            var isReadOnly = nodeContext.Select(c => c.IsReadOnly);
            var minimumIsReadOnly = nodeContext.Select(c => c.ConnectedOutputParameterIds.Contains(parameterId));
            return
                new EditableConnectorPropertyEditorViewModel(parameterId, nodeId, name, parameterIds, valueType, isReadOnly, minimumIsReadOnly,
                    _dispatch);
        }
    }
}
